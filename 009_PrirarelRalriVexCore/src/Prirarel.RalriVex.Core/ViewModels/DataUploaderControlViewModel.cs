/*
 * Lets a user pick or drop a CSV or JSON force-test file, parse it into either a NordBord or a
 * GroinBar test object, show and edit its fields, chart its force traces and build an edited
 * payload for upload. OpenFile and DropFile set FileName. LoadData runs TryParse, which chooses
 * TryParseCsv or TryParseJson by extension, stores the result in nordBordData or groinBarData,
 * copies its values into the bound string properties and publishes an event chosen by the injected
 * uploader service's type. DrawForce charts the stored objects. BuildDataToUpload works only from
 * the bound properties and the ForceData text. Status keeps a growing timestamped log that a null
 * assignment wipes.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;
using CsvHelper;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace Prirarel.RalriVex.Core.ViewModels
{
    using System.Windows.Input;

    /// <summary>
    ///     A view model in a mvvm pattern that represents a state for the Test data Uploader control to the Cloud
    /// </summary>
    internal class DataUploaderControlViewModel : BindableBase
    {
        #region Fields

        /// <summary>
        /// Set only by the three-argument constructor. DrawForce and the event-sending clear path
        /// call it, so those commands need that constructor.
        /// </summary>
        private readonly ICharts charts;

        /// <summary>
        /// Only the runtime type of this service is inspected, to choose which event and model type
        /// LoadData and BuildDataToUpload use. No member of it is called here.
        /// </summary>
        private readonly IDataUploaderService dataUploaderService;
        
        /// <summary>
        /// Carries the loaded or built model to listeners through GroinBarDataUploaderEvent and
        /// NordBordDataUploaderEvent, and carries null when the data is cleared.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Backing log for Status. It gains one timestamped line for each non-null assignment and
        /// is emptied by a null assignment.
        /// </summary>
        private readonly StringBuilder status;

        /// <summary>
        /// Written by OpenFile and DropFile and read by LoadData. Selecting a file does not load
        /// it.
        /// </summary>
        private string fileName;

        /// <summary>
        /// BuildDataToUpload parses this text with JsonConvert into the model type, so whatever
        /// ToString of the loaded model writes here must read back as that model for a build to
        /// succeed.
        /// </summary>
        private string forceData;

        /// <summary>
        /// Holds a Guid as text. BuildDataToUpload rejects the build if Guid.TryParse fails on it.
        /// </summary>
        private string team;

        private ObservableCollection<Guid> teams;

        private string athlete;

        private ObservableCollection<Guid> athletes;

        private string testType;

        private ObservableCollection<Guid> testTypes;

        /// <summary>
        /// Needed only on the GroinBar path of BuildDataToUpload. For NordBord data LoadData leaves
        /// it null.
        /// </summary>
        private string testPosition;

        private ObservableCollection<Guid> testPositions;

        private string notes;

        private string testId;

        /// <summary>
        /// Starts at 50, the lower end of the range the Frequency setter accepts.
        /// </summary>
        private int frequency = 50;

        /// <summary>
        /// LoadData writes this field and groinBarData directly as TryParse outputs. As traced
        /// through the parsers, at most one of the two is non-null after a load.
        /// </summary>
        private NordBordTestData nordBordData;

        private GroinBarTestData groinBarData;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DataUploaderControlViewModel"/> class.
        /// </summary>
        public DataUploaderControlViewModel()
        {
            // Created before the chained constructor body runs, so Status works whichever
            // constructor is used.
            this.status = new StringBuilder();

            // Each DelegateCommand is built without a can-execute predicate, so the commands are
            // always enabled.
            this.OpenFileCommand = new DelegateCommand(this.OpenFile);

            this.LoadDataCommand = new DelegateCommand(this.LoadData);

            this.ClearForceDataCommand = new DelegateCommand(this.ClearForceData);

            this.DrawForceCommand = new DelegateCommand(this.DrawForce);

            this.BuildDataToUploadCommand = new DelegateCommand(this.BuildDataToUpload);

            // Receives the DataObject from the view's drop gesture; DropFile handles a null
            // argument.
            this.DropFileCommand = new DelegateCommand<DataObject>(this.DropFile);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DataUploaderControlViewModel"/> class.
        /// </summary>
        public DataUploaderControlViewModel(
            ICharts charts, 
            IEventAggregator eventAggregator,
            IDataUploaderService dataUploaderService)
            : this()
        {
            // The parameterless constructor has already run through this(), so the commands exist
            // before the services are stored.
            this.charts = charts;
            this.dataUploaderService = dataUploaderService;
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="DataUploaderControlViewModel"/> class.
        /// </summary>
        ~DataUploaderControlViewModel()
        {
            // Passes false so the finalizer touches neither the event aggregator nor the chart. It
            // only resets fields and bound properties.
            this.ClearForceData(false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the name of the file.
        /// </summary>
        public string FileName
        {
            get => this.fileName;

            // Private, so the file name changes only through OpenFile or DropFile.
            private set => this.SetProperty(ref this.fileName, value);
        }

        /// <summary>
        ///     Gets or sets the force data.
        /// </summary>
        public string ForceData
        {
            get => this.forceData;

            set => this.SetProperty(ref this.forceData, value);
        }

        /// <summary>
        ///     Gets or sets the team.
        /// </summary>
        public string Team
        {
            get => this.team;

            set => this.SetProperty(ref this.team, value);
        }

        /// <summary>
        ///     Gets or sets the teams.
        /// </summary>
        public ObservableCollection<Guid> Teams
        {
            get => this.teams;

            set => this.SetProperty(ref this.teams, value);
        }

        /// <summary>
        ///     Gets or sets the profile identifier.
        /// </summary>
        public string Athlete
        {
            get => this.athlete;

            set => this.SetProperty(ref this.athlete, value);
        }

        /// <summary>
        ///     Gets or sets the profiles.
        /// </summary>
        public ObservableCollection<Guid> Athletes
        {
            get => this.athletes;

            set => this.SetProperty(ref this.athletes, value);
        }

        /// <summary>
        ///     Gets or sets the type of the test.
        /// </summary>
        public string TestType
        {
            get => this.testType;

            set => this.SetProperty(ref this.testType, value);
        }

        /// <summary>
        ///     Gets or sets the test types.
        /// </summary>
        public ObservableCollection<Guid> TestTypes
        {
            get => this.testTypes;

            set => this.SetProperty(ref this.testTypes, value);
        }

        /// <summary>
        ///     Gets or sets the test position.
        /// </summary>
        public string TestPosition 
        {
            get => this.testPosition;

            set => this.SetProperty(ref this.testPosition, value);
        }

        /// <summary>
        ///     Gets or sets the test positions.
        /// </summary>
        public ObservableCollection<Guid> TestPositions
        {
            get => this.testPositions;

            set => this.SetProperty(ref this.testPositions, value);
        }

        /// <summary>
        ///     Gets or sets the test identifier.
        /// </summary>
        public string TestId 
        {
            get => this.testId;

            set => this.SetProperty(ref this.testId, value);
        }

        /// <summary>
        ///     Gets or sets the notes.
        /// </summary>
        public string Notes
        {
            get => this.notes;

            set => this.SetProperty(ref this.notes, value);
        }

        /// <summary>
        ///     Gets or sets the device frequency. Values outside 50 to 200 are ignored.
        /// </summary>
        public int Frequency
        {
            get => this.frequency;

            set
            {
                // Out-of-range values are dropped without a change notification. For example,
                // assigning 250 or 25 leaves the previous value in place.
                if (value >= 50 && value <= 200)
                {
                    this.SetProperty(ref this.frequency, value);
                }
            }
        }

        /// <summary>
        ///     Gets the status strings.
        /// </summary>
        public string Status
        {
            // Returns the whole accumulated log, not only the latest message.
            get => this.status.ToString();

            private set
            {
                // A null assignment is the only way to empty the log. ClearForceData uses it.
                if (value is null)
                {
                    this.status.Clear();
                }
                else
                {
                    // Each entry is prefixed with the local time in the current culture's default
                    // format, followed by a colon.
                    var formattedStatus =
                        string.Format(format: "{0}: {1}", arg0: DateTime.Now, arg1: value);

                    this.status.AppendLine(formattedStatus);
                }

                // Raised by hand because the StringBuilder reference never changes, so SetProperty
                // would see no change.
                this.RaisePropertyChanged(propertyName: nameof(this.Status));
            }
        }

        /// <summary>
        ///     Opens the file.
        /// </summary>
        public ICommand OpenFileCommand { get; }

        /// <summary>
        ///     Loads the data.
        /// </summary>
        public ICommand LoadDataCommand { get; }

        /// <summary>
        ///     Clears the data.
        /// </summary>
        public ICommand ClearForceDataCommand { get; }
        
        /// <summary>
        ///     Draws the force.
        /// </summary>
        public ICommand DrawForceCommand { get; }

        /// <summary>
        ///     Uploads the data.
        /// </summary>
        public ICommand BuildDataToUploadCommand { get; }

        /// <summary>
        ///     Handles drop events.
        /// </summary>
        public ICommand DropFileCommand { get; }
        
        #endregion

        #region Methods

        /// <summary>
        /// Chooses a parser by file extension, ignoring case. Only .csv and .json are parsed. Any
        /// other extension, a null or empty name, or a missing file returns false with both outputs
        /// null.
        /// </summary>
        private static bool TryParse(string fileName, out NordBordTestData nordBordData, out GroinBarTestData groinBarData)
        {
            nordBordData = null;
            groinBarData = null;
            var result = false;

            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return result;
            }

            var fileInfo = new FileInfo(fileName);

            if (fileInfo.Extension.Equals(value: ".csv", comparisonType: StringComparison.OrdinalIgnoreCase))
            {
                // Only CsvHelper exceptions and null references are turned into false here.
                // Exceptions of other types thrown while reading the CSV propagate to LoadData.
                try
                {
                    return TryParseCsv(
                        fileName: fileName,
                        nordBordData: out nordBordData,
                        groinBarData: out groinBarData);
                }
                catch (Exception ex) when (ex is CsvHelperException || ex is NullReferenceException)
                {
                    // Reset because TryParseCsv may already have assigned a partly filled object
                    // before it threw.
                    nordBordData = null;
                    groinBarData = null;
                    return result;
                }
            }

            if (fileInfo.Extension.Equals(value: ".json", comparisonType: StringComparison.OrdinalIgnoreCase))
            {
                // File read and JSON errors are handled inside TryParseJson, so no catch is needed
                // here.
                return TryParseJson(
                    fileName: fileName,
                    nordBordData: out nordBordData,
                    groinBarData: out groinBarData);
            }

            return result;
        }

        private static bool TryParseCsv(string fileName, out NordBordTestData nordBordData, out GroinBarTestData groinBarData)
        {
            nordBordData = null;
            groinBarData = null;
            var success = false;
            using (var textReader = File.OpenText(path: fileName))
            {
                using (var csvReader = new CsvReader(reader: textReader, culture: CultureInfo.InvariantCulture))
                {
                    csvReader.Read();
                    // Only field 0 of the first row is checked, by substring, so a value such as
                    // "NordBord export" still matches.
                    var firstField = csvReader.GetField<string>(index: 0);

                    bool? isNordbord = null;

                    // Get device type, it should be in the firts row, first record of the csv file
                    if (firstField.IndexOf("nordbord", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        isNordbord = true;
                    }
                    else if (firstField.IndexOf("groinbar", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             firstField.IndexOf("forceframe", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        isNordbord = false;
                    }
                    else
                    {
                        // No supported device type in the first record
                        return success;
                    }

                    // The number of key/value rows read before the summary: 8 for NordBord and 9
                    // for GroinBar. Exactly that many rows are consumed whatever they contain.
                    var summaryFirstIndex = -1;

                    var teamId = Guid.Empty;
                    var athleteId = Guid.Empty;
                    var testTypeId = Guid.Empty;
                    var testPositionId = Guid.Empty;
                    var testId = Guid.Empty;
                    var testDate = DateTime.MinValue;
                    var deviceFrequency = 50;
                    string notes = null;
                    string device = null;

                    // The NordBord branch returns at its end, so code after it runs only for
                    // GroinBar or ForceFrame files.
                    if (isNordbord.Value)  // Nordbord cvs
                    {
                        summaryFirstIndex = 8;
                        nordBordData = new NordBordTestData
                                           {
                                               ForceTrace = new NordBordAthleteTestForceTrace(),
                                               TestSummary = new NordBordAthleteTestSummary()
                                           };

                        for (var i = 0; i < summaryFirstIndex; i++)
                        {
                            csvReader.Read();
                            var key = csvReader.GetField<string>(index: 0);

                            // Keys are compared lower-cased, and several spellings map to one
                            // value. Unknown keys and "recording date" are read but ignored, yet
                            // they still use up one of the fixed row slots.
                            switch (key.ToLower())
                            {
                                case "recording date":
                                    break;
                                case "team":
                                    teamId = csvReader.GetField<Guid>(index: 1);
                                    break;
                                case "athlete":
                                    athleteId = csvReader.GetField<Guid>(index: 1);
                                    break;
                                case "testtype":
                                case "test type":
                                    testTypeId = csvReader.GetField<Guid>(index: 1);
                                    break;
                                case "test id":
                                case "testid":
                                    testId = csvReader.GetField<Guid>(index: 1);
                                    break;
                                case "testdate":
                                case "test date":
                                    testDate = csvReader.GetField<DateTime>(index: 1);
                                    break;
                                case "note":
                                case "testnote":
                                case "test note":
                                    notes = csvReader.GetField<string>(index: 1);
                                    break;
                                case "frequency":
                                case "devicefrequency":
                                case "device frequency":
                                    // An empty value gives null and falls back to 50. No range
                                    // check is made here; LoadData's Frequency setter later
                                    // ignores values outside 50 to 200.
                                    deviceFrequency = csvReader.GetField<int?>(index: 1) ?? 50;
                                    break;
                                case "device":
                                    device = csvReader.GetField<string>(index: 1);
                                    break;
                            }
                        }

                        // Skip SUMMARY header
                        csvReader.Read();

                        // Skip fields keys, as we know all csv column names
                        csvReader.ReadHeader();

                        // Skip summary fields headers
                        csvReader.Read();

                        // Record a summary object
                        nordBordData.TestSummary = csvReader.GetRecord<NordBordAthleteTestSummary>();

                        // Skip 2 empty lines between summary and traces data section
                        csvReader.Read();
                        // ReadHeader takes the row most recently read as the column names, and the
                        // summary record is mapped onto the following row by those names.
                        csvReader.Read();

                        // Record force data
                        nordBordData.ForceTrace.Forces = csvReader.GetRecords<RawForceData>().ToArray();

                        // Fill the rest of the properties with values got from the main data section
                        nordBordData.TeamId = teamId;
                        nordBordData.TestSummary.AthleteId = athleteId;
                        nordBordData.TestSummary.TestId = testId;
                        nordBordData.TestSummary.TestTypeId = testTypeId;
                        nordBordData.TestSummary.TestDateUTC = testDate;
                        // The device is chosen in order: a non-blank Device from the summary
                        // columns, then the "device" key row, then "NordBord". For example, a
                        // blank summary Device and no device row give "NordBord".
                        nordBordData.TestSummary.Device = !string.IsNullOrWhiteSpace(nordBordData.TestSummary.Device) ? nordBordData.TestSummary.Device : device ?? "NordBord";
                        nordBordData.ForceTrace.Notes = notes;
                        nordBordData.ForceTrace.TestDateUTC = testDate;
                        nordBordData.ForceTrace.TestId = testId;
                        nordBordData.ForceTrace.TestTypeId = testTypeId;
                        nordBordData.ForceTrace.Device = !string.IsNullOrWhiteSpace(nordBordData.ForceTrace.Device) ? nordBordData.ForceTrace.Device : device ?? "NordBord";
                        nordBordData.ForceTrace.AthleteId = athleteId;
                        nordBordData.DeviceFrequency = deviceFrequency;
                        nordBordData.AthleteId = athleteId;
                        nordBordData.TestDate = testDate;
                        nordBordData.TestId = testId;
                        nordBordData.TestTypeId = testTypeId;
                        success = true;

                        return success;
                    }

                    // Groinbar / ForceFrame csv
                    summaryFirstIndex = 9;
                    // Same layout as the NordBord branch, with one more key row, for the test
                    // position. The samples are mapped to RawForceDataExtended, which holds inner
                    // and outer forces for both sides.
                    groinBarData = new GroinBarTestData
                                       {
                                           ForceTrace = new GroinBarAthleteTestForceTrace(),
                                           TestSummary = new GroinBarAthleteTestSummary()
                                       };

                    for (var i = 0; i < summaryFirstIndex; i++)
                    {
                        csvReader.Read();
                        var key = csvReader.GetField<string>(index: 0);
                        switch (key.ToLower())
                        {
                            case "recording date":
                                break;
                            case "team":
                                teamId = csvReader.GetField<Guid>(index: 1);
                                break;
                            case "athlete":
                                athleteId = csvReader.GetField<Guid>(index: 1);
                                break;
                            case "testtype":
                            case "test type":
                                testTypeId = csvReader.GetField<Guid>(index: 1);
                                break;
                            case "testposition":
                            case "test position":
                                testPositionId = csvReader.GetField<Guid>(index: 1);
                                break;
                            case "test id":
                            case "testid":
                                testId = csvReader.GetField<Guid>(index: 1);
                                break;
                            case "testdate":
                            case "test date":
                                testDate = csvReader.GetField<DateTime>(index: 1);
                                break;
                            case "note":
                            case "testnote":
                            case "test note":
                                notes = csvReader.GetField<string>(index: 1);
                                break;
                            case "frequency":
                            case "devicefrequency":
                            case "device frequency":
                                deviceFrequency = csvReader.GetField<int?>(index: 1) ?? 50;
                                break;
                            case "device":
                                device = csvReader.GetField<string>(index: 1);
                                break;
                        }
                    }

                    // Skip SUMMARY header
                    csvReader.Read();

                    // Skip fields keys, as we know all csv column names
                    csvReader.ReadHeader();

                    // Skip summary fields headers
                    csvReader.Read();

                    // Record a summary object
                    groinBarData.TestSummary = csvReader.GetRecord<GroinBarAthleteTestSummary>();

                    // Skip 2 empty lines between summary and traces data section
                    csvReader.Read();
                    csvReader.Read();

                    // Record force data
                    groinBarData.ForceTrace.Forces = csvReader.GetRecords<RawForceDataExtended>().ToArray();

                    // Fill the rest of the properties with values got from the main data section
                    groinBarData.TeamId = teamId;
                    groinBarData.TestSummary.AthleteId = athleteId;
                    groinBarData.TestSummary.TestId = testId;
                    groinBarData.TestSummary.TestTypeId = testTypeId;
                    groinBarData.TestSummary.TestPositionId = testPositionId;
                    groinBarData.TestSummary.TestDateUTC = testDate;
                    // Same device precedence as the NordBord branch, with "ForceFrame" as the
                    // final fallback.
                    groinBarData.TestSummary.Device = !string.IsNullOrWhiteSpace(groinBarData.TestSummary.Device) ? groinBarData.TestSummary.Device : device ?? "ForceFrame";
                    groinBarData.ForceTrace.Notes = notes;
                    groinBarData.ForceTrace.TestDateUTC = testDate;
                    groinBarData.ForceTrace.TestId = testId;
                    groinBarData.ForceTrace.TestTypeId = testTypeId;
                    groinBarData.ForceTrace.TestPositionId = testPositionId;
                    groinBarData.ForceTrace.Device = !string.IsNullOrWhiteSpace(groinBarData.ForceTrace.Device) ? groinBarData.ForceTrace.Device : device ?? "ForceFrame";
                    groinBarData.ForceTrace.AthleteId = athleteId;
                    groinBarData.DeviceFrequency = deviceFrequency;
                    groinBarData.AthleteId = athleteId;
                    groinBarData.TestDate = testDate;
                    groinBarData.TestId = testId;
                    groinBarData.TestPositionId = testPositionId;
                    groinBarData.TestTypeId = testTypeId;
                    success = true;

                    return success;
                }
            }
        }

        private static bool TryParseJson(string fileName, out NordBordTestData nordBordData, out GroinBarTestData groinBarData)
        {
            // This check allows to use ForceFrame data set for NordBord too, but vise-versa is NOT true.
            //      as it usually uploading the same data just to NordBord table rather than ForceFrame table
            //      as groinBarData is always null after TryParse()
            // This however requires to check Device property at upload time in the UploaderService and in
            // QueryHistoryService wheb filtering data for each device
            nordBordData = null;
            // Both outputs start as null so every early return leaves them defined.
            groinBarData = null;
            var result = false;
            string json;

            // Only IOException is turned into false. Other read failures, such as denied access,
            // propagate.
            try
            {
                json = File.ReadAllText(path: fileName);
            }
            catch (IOException)
            {
                return result;
            }

            // GroinBar is tried first because it can be told apart by its test position. A JSON
            // error only leaves result false so the NordBord attempt still runs.
            try
            {
                groinBarData = JsonConvert.DeserializeObject<GroinBarTestData>(value: json);
                result = true;
            }
            catch (JsonException)
            {
            }

            if (groinBarData is object && result)
            {
                // A GroinBar result is kept only if TestPositionId has a non-empty value. For
                // example, JSON without that member deserializes without error but fails this
                // test, so it falls through to the NordBord attempt.
                if (groinBarData.TestPositionId.HasValue && groinBarData.TestPositionId != default(Guid))
                {
                    return result;
                }

                groinBarData = null;
                result = false;

            }

            try
            {
                // Newtonsoft ignores JSON members the target type lacks by default, so GroinBar
                // JSON without a position also loads as NordBord data here.
                nordBordData = JsonConvert.DeserializeObject<NordBordTestData>(value: json);
                result = true;
            }
            catch (JsonException)
            {
            }

            return result;
        }

        /// <summary>
        /// Shows a modal file picker starting in the user's documents folder. Cancelling and
        /// choosing a file that does not exist give the same status and leave FileName unchanged.
        /// </summary>
        private void OpenFile()
        {
            var openFileDialog =
                new OpenFileDialog
                    {
                        Filter =
                            "CSV files (*.csv)|*.csv|JSON files (*.json)|*.json|Text files (*.txt)|*.txt|All files (*.*)|*.*",
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        Multiselect = false,
                    };

            var result = openFileDialog.ShowDialog();

            if (result is null || !result.Value || !File.Exists(path: openFileDialog.FileName))
            {
                this.Status = "Unable to open file";

                return;
            }

            this.FileName = openFileDialog.FileName;
            this.Status = "File is selected";
        }

        private void LoadData()
        {
            // Rechecked here because DropFile sets FileName without checking that the file exists.
            if (string.IsNullOrEmpty(this.FileName) || !File.Exists(path: this.FileName))
            {
                this.Status = "File does not exist";

                return;
            }

            // The outputs are the fields themselves, so a failed parse leaves both null while the
            // bound text properties keep their previous values.
            if (TryParse(
                    fileName: this.FileName,
                    nordBordData: out this.nordBordData,
                    groinBarData: out this.groinBarData))
            {
                // The null-coalescing chains pick whichever model was loaded, since at most one of
                // the two is non-null.
                this.ForceData = this.nordBordData?.ToString() ?? this.groinBarData?.ToString();
                this.Team = this.nordBordData?.TeamId.ToString() ?? this.groinBarData?.TeamId.ToString();
                this.Athlete = this.nordBordData?.TestSummary?.AthleteId.ToString() ??
                               this.groinBarData?.TestSummary?.AthleteId.ToString();
                this.TestType = this.nordBordData?.TestSummary?.TestTypeId.ToString() ??
                                this.groinBarData?.TestSummary?.TestTypeId.ToString();
                // Left null for NordBord data because that model has no test position.
                this.TestPosition = this.groinBarData?.TestSummary?.TestPositionId.ToString();
                this.TestId = this.nordBordData?.TestSummary?.TestId.ToString() ??
                              this.groinBarData?.TestSummary?.TestId.ToString();
                // The summary's notes take precedence over the trace's. The CSV parser fills only
                // the trace notes.
                this.Notes = this.nordBordData?.TestSummary?.Notes ?? this.nordBordData?.ForceTrace?.Notes ??
                             this.groinBarData?.TestSummary?.Notes ?? this.groinBarData?.ForceTrace?.Notes;
                // The file's frequency still goes through the setter's range check. For example, a
                // file value of 1000 is ignored and the current Frequency stays. A null value
                // reassigns the current value.
                this.Frequency = this.nordBordData?.DeviceFrequency ?? this.groinBarData?.DeviceFrequency ?? this.Frequency;

                // The event is chosen by the service type, not by the file type. With the GroinBar
                // service, a NordBord file therefore publishes a null groinBarData.
                if (this.dataUploaderService is GroinBarDataUploaderService)
                {
                    this.eventAggregator.GetEvent<GroinBarDataUploaderEvent>().Publish(groinBarData);
                }
                else if (this.dataUploaderService is NordBordDataUploaderService)
                {
                    this.eventAggregator.GetEvent<NordBordDataUploaderEvent>().Publish(nordBordData);
                }

                this.Status = "File data is loaded and ready to be uploaded";
            }
            else
            {
                this.Status = "Unable to parse the data from the file";
            }
        }

        /// <summary>
        /// Entry point for ClearForceDataCommand. It always notifies listeners and the chart.
        /// </summary>
        private void ClearForceData() {
            ClearForceData(sendEvent: true);
        }

        private void ClearForceData(bool sendEvent)
        {
            this.ForceData = null;
            // Assigning null wipes the whole status log rather than adding a line. Frequency is
            // not reset.
            this.Status = null;
            this.groinBarData = null;
            this.nordBordData = null;
            this.Team = null;
            this.Athlete = null;
            this.TestId = null;
            this.TestType = null;
            this.TestPosition = null;
            this.Notes = null;

            if (sendEvent)
            {
                // Publishing null on both events tells listeners of either device that no data is
                // loaded, whichever service is injected.
                this.eventAggregator.GetEvent<NordBordDataUploaderEvent>().Publish(null);
                this.eventAggregator.GetEvent<GroinBarDataUploaderEvent>().Publish(null);
                this.charts.ClearData();
            }
        }

        /// <summary>
        /// Draws from the objects stored by LoadData, not from the ForceData text or the Frequency
        /// property, so edits to those do not change the chart. NordBord data is checked first.
        /// </summary>
        private void DrawForce()
        {
            IEnumerable<double> forceLeft = null;
            IEnumerable<double> forceRight = null;
            IEnumerable<double> innerLeft = null;
            IEnumerable<double> innerRight = null;
            IEnumerable<double> outerLeft = null;
            IEnumerable<double> outerRight = null;

            if (this.nordBordData != null)
            {
                // Select is deferred, so the force values are read only when the chart enumerates
                // them. A null Forces array passes null series to DrawData.
                forceLeft = this.nordBordData?.ForceTrace?.Forces?.Select(f => f.LeftForce);
                forceRight = this.nordBordData?.ForceTrace?.Forces?.Select(f => f.RightForce);

                this.Status = "Drawing Nordbord data";

                this.charts.DrawData(
                    forceLeft: forceLeft,
                    forceRight: forceRight,
                    frequency: this.nordBordData.DeviceFrequency ?? 50);
            }
            else if (this.groinBarData != null)
            {
                innerLeft = this.groinBarData?.ForceTrace?.Forces?.Select(f => f.InnerLeftForce);
                innerRight = this.groinBarData?.ForceTrace?.Forces?.Select(f => f.InnerRightForce);
                outerLeft = this.groinBarData?.ForceTrace?.Forces?.Select(f => f.OuterLeftForce);
                outerRight = this.groinBarData?.ForceTrace?.Forces?.Select(f => f.OuterRightForce);

                this.Status = "Drawing ForceFrame data";

                this.charts.DrawData(
                    innerLeft: innerLeft,
                    innerRight: innerRight,
                    outerLeft: outerLeft,
                    outerRight: outerRight,
                    frequency: this.groinBarData.DeviceFrequency ?? 50);
            }
            else
            {
                this.Status = "Unable to draw data";
            }
        }

        /// <summary>
        /// Builds the payload from the edited text and fields, not from the stored models. Four
        /// Guid fields must parse, then ForceData is deserialized fresh. Ids, notes, team and
        /// frequency are overwritten from the bound properties, and the result is published and
        /// written back to ForceData. The stored nordBordData and groinBarData fields are not
        /// updated.
        /// </summary>
        private void BuildDataToUpload()
        {
            // The checks short-circuit, so the first field that fails stops the build. Null text,
            // as after a clear, fails Guid.TryParse.
            if (!Guid.TryParse(input: this.Team, result: out var teamId) ||
                !Guid.TryParse(input: this.Athlete, result: out var athleteId) ||
                !Guid.TryParse(input: this.TestType, result: out var testTypeId) ||
                !Guid.TryParse(input: this.TestId, result: out var testId))
            {
                this.Status = "Unable to convert Team/ Profile/ TestType/ TestID to Guid type";

                return;
            }

            if (Frequency <= 50)
            {
                Frequency = 50;
            }
            else if (Frequency >= 200)
            {
                Frequency = 200;
            }

            // The model type is chosen by the service type, so the ForceData text must match the
            // injected device.
            if (this.dataUploaderService is GroinBarDataUploaderService)
            {
                GroinBarTestData data = null;

                try
                {
                    data = JsonConvert.DeserializeObject<GroinBarTestData>(value: this.ForceData);
                }
                catch (Exception ex) when (ex is JsonException || ex is ArgumentException)
                {
                    this.Status = "Unable to deserialize Force Data from the textbox";
                    
                    return;
                }

                // An empty text box deserializes to null and is rejected here, as is JSON that
                // lacks either section.
                if (data?.TestSummary is null || data.ForceTrace is null)
                {
                    this.Status = "Force Data in the textbox has no summary or trace data";

                    return;
                }

                // The test position is required only for GroinBar data and is checked after the
                // text is parsed. A missing position still stops the build before anything is
                // published.
                if (!Guid.TryParse(input: this.TestPosition, result: out var testPositionId))
                {
                    this.Status = "Unable to convert TestPosition to Guid type";

                    return;
                }

                // The test date is not overwritten, so it keeps whatever the text holds.
                data.TestSummary.AthleteId = athleteId;
                data.TestSummary.Notes = this.Notes;
                data.TestSummary.TestId = testId;
                data.TestSummary.TestPositionId = testPositionId;
                data.TestSummary.TestTypeId = testTypeId;

                data.ForceTrace.AthleteId = athleteId;
                data.ForceTrace.Notes = this.Notes;
                data.ForceTrace.TestId = testId;
                data.ForceTrace.TestPositionId = testPositionId;
                data.ForceTrace.TestTypeId = testTypeId;

                data.TeamId = teamId;
                data.DeviceFrequency = Frequency;

                this.eventAggregator.GetEvent<GroinBarDataUploaderEvent>().Publish(data);

                // Writes the merged values back so the text box shows exactly what was published.
                this.ForceData = data.ToString();
            }
            else if (this.dataUploaderService is NordBordDataUploaderService)
            {
                NordBordTestData data = null;

                try
                {
                    data = JsonConvert.DeserializeObject<NordBordTestData>(value: this.ForceData);
                }
                catch (Exception ex) when (ex is JsonException || ex is ArgumentException)
                {
                    this.Status = "Unable to deserialize Force Data from the textbox";

                    return;
                }

                if (data?.TestSummary is null || data.ForceTrace is null)
                {
                    this.Status = "Force Data in the textbox has no summary or trace data";

                    return;
                }

                // Same merge as the GroinBar branch, without a test position.
                data.TestSummary.AthleteId = athleteId;
                data.TestSummary.Notes = this.Notes;
                data.TestSummary.TestId = testId;
                data.TestSummary.TestTypeId = testTypeId;

                data.ForceTrace.AthleteId = athleteId;
                data.ForceTrace.Notes = this.Notes;
                data.ForceTrace.TestId = testId;
                data.ForceTrace.TestTypeId = testTypeId;
                data.TeamId = teamId;
                data.DeviceFrequency = Frequency;

                this.eventAggregator.GetEvent<NordBordDataUploaderEvent>().Publish(data);

                this.ForceData = data.ToString();
            }
            else
            {
                // Returns early so the completion message is never logged when no known service
                // type is injected.
                this.Status = "No Uploader service is available";

                return;
            }
            
            this.Status = "Data Build is completed. Ready to upload to the cloud";
        }

        /// <summary>
        /// Only the first dropped path is used. It is stored without checking that it exists, and
        /// LoadData reports a missing file.
        /// </summary>
        private void DropFile(DataObject e)
        {
            if (e?.ContainsFileDropList() == true)
            {
                var fileDropList = e.GetFileDropList();
                // An empty drop list gives a null FileName, which the status shows as "null" and
                // LoadData then rejects.
                this.FileName = fileDropList.Cast<string>().FirstOrDefault();
                this.Status = "Opening File [" + (this.FileName ?? "null") + "]";
                this.LoadData();
            }
            else
            {
                this.Status = "Unable to open the file";
            }
        }

        #endregion
    }
}
