/*
 * Exports the current athlete's NordBord test to a JSON or CSV file that the user picks in a save
 * dialog. ExportAs chooses the format. Each export path stamps the record time, builds a default
 * file name from that time and the selected athlete and test type, and shows the dialog. Only when
 * the user confirms does it call BuildData to fill the shared NordBordTestData object from the
 * athlete and test contexts, and then write the file. Both paths return false on cancel or on a
 * logged IO or access error, and true on success; the one data object is overwritten on every
 * export.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    public class NordBordDataExporterService : BindableBase, IDataExporterService
    {
        /// <summary>
        /// Uses dots and a hyphen rather than colons or slashes, so the stamp can sit inside a file
        /// name.
        /// </summary>
        private const string DateTimeFormat = "yyyy.MM.dd-HH.mm.ss";
        private readonly AthleteContext athleteContext;
        private readonly NordBordTestContext nordBordTestContext;
        /// <summary>
        /// Created by the parameterless constructor and reused by every export, so values from an
        /// earlier export are replaced, not kept alongside.
        /// </summary>
        private readonly NordBordTestData nordBordTestData;

        public NordBordDataExporterService()
        {
            nordBordTestData = new NordBordTestData();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the data object exists. Both contexts are
        /// dereferenced without null checks when building the file name and the data, so exports
        /// need this constructor.
        /// </summary>
        public NordBordDataExporterService(NordBordTestContext nordBordTestContext, AthleteContext athleteContext)
            : this()
        {
            this.athleteContext = athleteContext;
            this.nordBordTestContext = nordBordTestContext;
        }

        public bool ExportAs(DataFileType dataFileType)
        {
            // Any value other than Json or Csv falls back to a JSON export.
            switch (dataFileType)
            {
                case DataFileType.Json:
                    return ExportAsJson();
                case DataFileType.Csv:
                    return ExportAsCsv();
                default:
                    return ExportAsJson();
            }
        }

        /// <summary>
        /// A missing team, athlete or test type becomes Guid.Empty instead of throwing. The force
        /// trace and summary are generated for AthleteId, so they must be filled after it.
        /// </summary>
        private void BuildData()
        {
            nordBordTestData.TeamId = athleteContext.SelectedTeam?.Id ?? Guid.Empty;
            nordBordTestData.AthleteId = athleteContext.SelectedAthlete?.Id ?? Guid.Empty;

            nordBordTestData.ForceTrace = nordBordTestContext.GenerateAthleteTestForceTrace(nordBordTestData.AthleteId, true);
            nordBordTestData.TestSummary = nordBordTestContext.GenerateAthleteTestSummary(nordBordTestData.AthleteId);

            nordBordTestData.TestTypeId = nordBordTestContext.TestType?.Id ?? Guid.Empty;
            nordBordTestData.TestId = nordBordTestContext.TestId;
            nordBordTestData.TestDate = nordBordTestContext.TestDate;

            nordBordTestData.UseMaxAsBaseline = false;
            nordBordTestData.DeviceFrequency = nordBordTestContext.Frequency;

            // Keeps a record time that is already set and replaces only an unset (MinValue) one
            // with the current time.
            if (nordBordTestData.RecordDateUtc == DateTime.MinValue)
            {
                nordBordTestData.RecordDateUtc = DateTime.UtcNow;
            }
        }

        private bool ExportAsJson()
        {
            // Stamped before the dialog so the default file name and the serialized record carry
            // the same time.
            nordBordTestData.RecordDateUtc = DateTime.UtcNow;
            // Null or empty parts are dropped by the Where before joining with hyphens. With no
            // test type selected, for example, the name becomes "NB-" + athlete name + "-" +
            // stamp.
            var fileNameBase = new List<string>
                                   {
                                       "NB",
                                       athleteContext.SelectedAthlete?.FullName,
                                       nordBordTestContext.TestType?.Name,
                                       nordBordTestData.RecordDateUtc.ToString(DateTimeFormat)
                                   };

            var dlg = new SaveFileDialog
                          {
                              Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
                              InitialDirectory =
                                  Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                              FileName = string.Join("-", fileNameBase.Where(s => !string.IsNullOrEmpty(s)))
                          };
            bool? result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and both null and false count as cancel, so
            // nothing is built or written.
            if (result != true)
            {
                return false;
            }

            try
            {
                // Only IOException and UnauthorizedAccessException are caught and turned into
                // false. Any other exception from building or serializing reaches the caller.
                BuildData();
                // CreateText overwrites an existing file at the chosen path.
                using (StreamWriter sw = File.CreateText(dlg.FileName))
                {
                    var writer = new JsonSerializer();
                    writer.Serialize(sw, nordBordTestData);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Error(e, "{ExportAsCsv} Error:", "ExportAsCsv");
                return false;
            }

            return true;
        }

        private bool ExportAsCsv()
        {
            nordBordTestData.RecordDateUtc = DateTime.UtcNow;

            var fileNameBase = new List<string>
                                   {
                                       "NB",
                                       athleteContext.SelectedAthlete?.FullName,
                                       nordBordTestContext.TestType?.Name,
                                       nordBordTestData.RecordDateUtc.ToString(DateTimeFormat)
                                   };

            var dlg = new SaveFileDialog
                          {
                              Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                              InitialDirectory =
                                  Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                              FileName = string.Join("-", fileNameBase.Where(s => !string.IsNullOrEmpty(s)))
                          };
            bool? result = dlg.ShowDialog();

            if (result != true)
            {
                return false;
            }

            try
            {
                BuildData();
                using (StreamWriter sw = File.CreateText(dlg.FileName))
                using (var writer = new CsvWriter(sw, CultureInfo.InvariantCulture))
                {
                    // Writes a block of label/value rows, one pair per row, then a blank row, the
                    // summary table, another blank row and the force-sample table.
                    writer.WriteField("Nordbord Raw Data");
                    writer.NextRecord();
                    writer.WriteField("Recording Date");
                    // Falls back to the current time if the record time is still unset.
                    writer.WriteField(nordBordTestData.RecordDateUtc == DateTime.MinValue
                                          ? DateTime.UtcNow
                                          : nordBordTestData.RecordDateUtc);
                    writer.NextRecord();
                    writer.WriteField("Frequency");
                    writer.WriteField(nordBordTestData.DeviceFrequency);
                    writer.NextRecord();
                    writer.WriteField("Team");
                    writer.WriteField(nordBordTestData.TeamId);
                    writer.NextRecord();
                    writer.WriteField("Athlete");
                    writer.WriteField(nordBordTestData.AthleteId);
                    writer.NextRecord();
                    writer.WriteField("TestType");
                    writer.WriteField(nordBordTestData.TestTypeId);
                    writer.NextRecord();
                    writer.WriteField("Test ID");
                    writer.WriteField(nordBordTestData.TestId);
                    writer.NextRecord();
                    writer.WriteField("Test Date");
                    // TestDate is nullable, so a missing test date writes an empty field.
                    writer.WriteField(nordBordTestData.TestDate?.UtcDateTime);
                    writer.NextRecord();
                    writer.WriteField("Test Note");
                    writer.WriteField(nordBordTestData.ForceTrace.Notes);
                    writer.NextRecord();
                    // The second NextRecord ends an empty row that separates the metadata block
                    // from the summary table.
                    writer.NextRecord();

                    // Header columns come from the members of NordBordAthleteTestSummary, followed
                    // by a single summary row.
                    writer.WriteHeader<NordBordAthleteTestSummary>();
                    writer.NextRecord();
                    writer.WriteRecord(nordBordTestData.TestSummary);
                    writer.NextRecord();

                    writer.NextRecord();
                    // Header for the raw samples, followed by one row per entry in the force
                    // trace.
                    writer.WriteHeader<RawForceData>();
                    writer.NextRecord();
                    writer.WriteRecords(nordBordTestData.ForceTrace.Forces);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Error(e, "{ExportAsCsv} Error:", "ExportAsCsv");
                return false;
            }

            return true;
        }
    }
}
