using System;

namespace Prirarel.RalriVex.Core.Constants
{
    /// <summary>
    /// Facts of the running program: the session id every log entry carries.
    /// </summary>
    public static class AppInfo
    {
        public static string SessionId { get; } = Guid.NewGuid().ToString();
    }
}
