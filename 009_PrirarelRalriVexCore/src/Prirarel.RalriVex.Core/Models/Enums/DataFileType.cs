/*
 * Data file formats; Json is 0, the default, and Csv is 1.
 */
namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum DataFileType
    {
        Json,
        Csv
    }
}
