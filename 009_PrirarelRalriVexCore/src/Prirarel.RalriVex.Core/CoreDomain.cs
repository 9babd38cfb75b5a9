using System.Collections.Generic;
using System.Reflection;

namespace Prirarel.RalriVex.Core
{
    /// <summary>
    /// The libraries the core is built on (the licences page lists them).
    /// </summary>
    public static class CoreDomain
    {
        public static IEnumerable<AssemblyName> GetAssemblies()
        {
            return typeof(CoreDomain).Assembly.GetReferencedAssemblies();
        }
    }
}
