/*
 * Creates a new NordDataLogger, returned as an IDataLogger, on every call.
 */
namespace Prirarel.RalriVex.Win32.USB.Services
{
    public static class DataLoggerFactory
    {
        public static IDataLogger GetNew()
        {
            return new NordDataLogger();
        }
    }
}
