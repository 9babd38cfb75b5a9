/*
 * Exports the current groin bar test, for the selected athlete and team, to a JSON or CSV file the
 * user picks in a save dialog. ExportAs chooses the format, and each export method stamps the
 * record time, builds a default file name, and shows the dialog. Only after the user confirms does
 * it call BuildData to fill the shared groinBarTestData object from the two contexts, then write
 * the file. I/O and access errors are logged and reported as false; a cancelled dialog also
 * returns false.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Microsoft.Win32;

using Newtonsoft.Json;

using Prism.Mvvm;

using Serilog;

using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// This class represents the GroinBar Data Exporter Service.
    /// </summary>
    /// <seealso cref="BindableBase" />
    /// <seealso cref="IDataExporterService" />
    public class GroinBarDataExporterService : BindableBase, IDataExporterService
    {
        /// <summary>
        /// Uses dots and dashes but no colons, so the timestamp can appear in a Windows file name.
        /// </summary>
        private const string DateTimeFormat = "yyyy.MM.dd-HH.mm.ss";

        /// <summary>
        /// Supplies the selected team and athlete ids; BuildData reads it and falls back to
        /// Guid.Empty when nothing is selected.
        /// </summary>
        private readonly AthleteContext athleteContext;
        /// <summary>
        /// Generates the force trace and summary and provides the test type, ids, date and
        /// frequency copied into each export.
        /// </summary>
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        /// <summary>
        /// Reused across exports: each call of BuildData overwrites its fields rather than creating
        /// a new object.
        /// </summary>
        private readonly GroinBarTestData groinBarTestData;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroinBarDataExporterService" /> class.
        /// </summary>
        public GroinBarDataExporterService()
        {
            // Creates the test data object so the other constructor, which chains here, starts
            // with it in place.
            this.groinBarTestData = new GroinBarTestData();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroinBarDataExporterService"/> class.
        /// </summary>
        /// <param name="groinBarTrainingContext">The groin bar training context.</param>
        /// <param name="athleteContext">The athlete context.</param>
        public GroinBarDataExporterService(GroinBarTrainingContext groinBarTrainingContext, AthleteContext athleteContext) : this()
        {
            this.athleteContext = athleteContext;
            this.groinBarTrainingContext = groinBarTrainingContext;
        }

        /// <summary>
        /// Exports the file as the specified data file type.
        /// </summary>
        /// <param name="dataFileType">Type of the data file.</param>
        /// <returns>True if the data has been exported correctly, False if it failed.</returns>
        public bool ExportAs(DataFileType dataFileType)
        {
            // Only Csv selects CSV; every other value, including ones added to the enum later,
            // falls through to JSON.
            return dataFileType switch
            {
                DataFileType.Csv => this.ExportAsCsv(),
                _ => this.ExportAsJson()
            };
        }

        /// <summary>
        /// Builds the data.
        /// <para>Fills all fields of the test data, generating the Force Trace in export mode.</para>
        /// </summary>
        private void BuildData()
        {
            // Each id falls back to Guid.Empty when the selection or test type is missing, so the
            // export still writes a value rather than throwing.
            this.groinBarTestData.TeamId = this.athleteContext.SelectedTeam?.Id ?? Guid.Empty;
            this.groinBarTestData.AthleteId = this.athleteContext.SelectedAthlete?.Id ?? Guid.Empty;
            // The athlete id set just above is passed here, so these two assignments must stay in
            // this order.
            this.groinBarTestData.ForceTrace = this.groinBarTrainingContext.GenerateAthleteTestForceTrace(this.groinBarTestData.AthleteId, true);
            this.groinBarTestData.TestSummary = this.groinBarTrainingContext.GenerateAthleteTestSummary(this.groinBarTestData.AthleteId);
            this.groinBarTestData.TestTypeId = this.groinBarTrainingContext.FlattenedTestType?.Id ?? Guid.Empty;
            this.groinBarTestData.TestPositionId = this.groinBarTrainingContext.FlattenedTestType?.TestPositionId ?? Guid.Empty;
            this.groinBarTestData.TestId = this.groinBarTrainingContext.TestId;
            this.groinBarTestData.TestDate = this.groinBarTrainingContext.TestDate;
            this.groinBarTestData.UseMaxAsBaseline = false;
            this.groinBarTestData.DeviceFrequency = this.groinBarTrainingContext.Frequency;
            
            // Keeps a record time already set by the caller, such as the export methods, and
            // stamps the current time only when none was set.
            if (this.groinBarTestData.RecordDateUtc == DateTime.MinValue)
            {
                this.groinBarTestData.RecordDateUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Exports the athlete data to a JSON File.
        /// </summary>
        /// <returns>True if the data has been exported correctly, False if it failed or was cancelled.</returns>
        private bool ExportAsJson()
        {
            // Set before the file name is built, so the timestamp in the name matches the
            // recording date written into the file.
            this.groinBarTestData.RecordDateUtc = DateTime.UtcNow;

            // Missing names give null pieces, which the join below drops. For example, with no
            // selected athlete the name becomes FF, then the test type and position, then the
            // timestamp, joined by dashes.
            List<string> filenamePieces = new List<string>
                {
                    "FF",
                    athleteContext.SelectedAthlete?.FullName,
                    $"{groinBarTrainingContext.FlattenedTestType?.Name} {groinBarTrainingContext.FlattenedTestType?.TestPositionNameShortened}",
                    groinBarTestData.RecordDateUtc.ToString(DateTimeFormat)
                };

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                FileName = string.Join("-", filenamePieces.Where(s => !string.IsNullOrEmpty(s)))
            };

            // ShowDialog returns a nullable bool, so both false and null are treated as cancel,
            // and nothing is built or written.
            if (saveFileDialog.ShowDialog() != true)
            {
                return false;
            }

            try
            {
                // Data is built only after the user confirms. Exceptions from BuildData other than
                // the two caught types are not handled here and reach the caller.
                this.BuildData();
                // CreateText replaces an existing file of the same name.
                using (StreamWriter file = File.CreateText(saveFileDialog.FileName))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(file, this.groinBarTestData);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                // Any I/O or permission failure is logged and reported as false instead of being
                // thrown.
                Log.Error(exception, "{ExportAsCsv} Error:", nameof(this.ExportAsCsv));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exports the athlete data to a CSV File.
        /// </summary>
        /// <returns>True if the data has been exported correctly, False if it failed or was cancelled.</returns>
        private bool ExportAsCsv()
        {
            // Stamped before the file name is built, as in the JSON export, so the name and the
            // recording-date row agree.
            this.groinBarTestData.RecordDateUtc = DateTime.UtcNow;

            List<string> filenamePieces = new List<string>
                {
                    "FF",
                    this.athleteContext.SelectedAthlete?.FullName,
                    $"{groinBarTrainingContext.FlattenedTestType?.Name} {groinBarTrainingContext.FlattenedTestType?.TestPositionNameShortened}",
                    this.groinBarTestData.RecordDateUtc.ToString(DateTimeFormat)
                };

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                FileName = string.Join("-", filenamePieces.Where(s => !string.IsNullOrEmpty(s)))
            };

            // A cancelled or closed dialog returns false before any data is built.
            if (saveFileDialog.ShowDialog() != true)
            {
                return false;
            }

            try
            {
                // Fills the shared test data from the contexts just before writing.
                this.BuildData();
                using (StreamWriter file = File.CreateText(saveFileDialog.FileName))
                using (var csvWriter = new CsvHelper.CsvWriter(file, CultureInfo.InvariantCulture))
                {
                    // The file is laid out as labelled key/value rows, then a blank line, the
                    // summary header and one summary row, another blank line, and finally the
                    // force sample header and one row per sample.
                    csvWriter.WriteField("ForceFrame Raw Data");
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Recording Date");
                    // Falls back to the current time if the recording date is still unset.
                    csvWriter.WriteField(this.groinBarTestData.RecordDateUtc == DateTime.MinValue ? DateTime.UtcNow : this.groinBarTestData.RecordDateUtc);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Frequency");
                    csvWriter.WriteField(this.groinBarTestData.DeviceFrequency);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Team");
                    csvWriter.WriteField(this.groinBarTestData.TeamId);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Athlete");
                    csvWriter.WriteField(this.groinBarTestData.AthleteId);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("TestType");
                    csvWriter.WriteField(this.groinBarTestData.TestTypeId);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("TestPosition");
                    csvWriter.WriteField(this.groinBarTestData.TestPositionId);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Test ID");
                    csvWriter.WriteField(this.groinBarTestData.TestId);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Test Date");
                    // TestDate is nullable; when present it is written converted to UTC, otherwise
                    // the field is left empty.
                    csvWriter.WriteField(this.groinBarTestData.TestDate?.UtcDateTime);
                    csvWriter.NextRecord();

                    csvWriter.WriteField("Test Note");
                    csvWriter.WriteField(this.groinBarTestData.ForceTrace.Notes);
                    csvWriter.NextRecord();
                    // A second NextRecord with no fields written emits an empty line separating
                    // the metadata from the summary table.
                    csvWriter.NextRecord();

                    // The header comes from the GroinBarAthleteTestSummary members, and the
                    // WriteRecord below writes the values in the same column order.
                    csvWriter.WriteHeader<GroinBarAthleteTestSummary>();
                    csvWriter.NextRecord();

                    csvWriter.WriteRecord(this.groinBarTestData.TestSummary);
                    csvWriter.NextRecord();
                    csvWriter.NextRecord();

                    // Column names for the force rows come from RawForceDataExtended, so the items
                    // in Forces must match that type's members.
                    csvWriter.WriteHeader<RawForceDataExtended>();
                    csvWriter.NextRecord();

                    // WriteRecords writes every sample with no trailing NextRecord needed.
                    // Disposing the writers at the end of the using blocks flushes the output to
                    // the file.
                    csvWriter.WriteRecords(this.groinBarTestData.ForceTrace.Forces);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Log.Error(exception, "{ExportAsCsv} Error:", nameof(this.ExportAsCsv));
                return false;
            }

            return true;
        }
    }
}
