/*
 * Keeps a compile-time reference to the Akavache SQLite blob cache type through a class that is
 * never meant to run.
 */
using Akavache.Sqlite3;
using Prirarel.RalriVex.Common;
using Prirarel.RalriVex.GroinBar;
using Prirarel.RalriVex.GroinBar.ViewModels;
using Prirarel.RalriVex.GroinBar.Views;

namespace Prirarel.RalriVex.GroinBar
{
    [Preserve]
    public static class LinkerPreserve
    {
        /// <summary>
        /// Any first access to this class runs the static constructor, which throws, so it only
        /// holds the type reference.
        /// </summary>
        static LinkerPreserve() => throw new System.Exception(
            typeof(SQLitePersistentBlobCache).FullName
        );
    }
}
