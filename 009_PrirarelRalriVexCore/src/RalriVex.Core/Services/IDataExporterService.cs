/*
 * Contract for exporting data in a chosen DataFileType, reporting success as a bool.
 */
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IDataExporterService
    {
        bool ExportAs(DataFileType dataFileType);
    }
}
