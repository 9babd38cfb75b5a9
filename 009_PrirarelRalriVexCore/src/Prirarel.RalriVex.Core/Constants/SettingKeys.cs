namespace Prirarel.RalriVex.Core.Constants
{
    /// <summary>
    /// Keys of the settings kept by the storage service.
    /// </summary>
    public static class SettingKeys
    {
        public const string NordBordFrequency = "NordBordFrequency";

        public const string GroinBarFrequency = "GroinBarFrequency";
    }
}
