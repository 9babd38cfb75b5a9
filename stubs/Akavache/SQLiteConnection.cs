// Stands in for Akavache.Sqlite3: the Akavache.Sqlite3.Internal members AkavacheManager uses (SQLiteConnection
// Execute/ExecuteScalar/CreateTable/Insert, SQLiteException, [PrimaryKey], [Indexed]), written from its callers over
// the served sqlite-net-pcl: a table is named after its class, a column after each property (dates as ticks).
using System;
using System.Linq;
using System.Reflection;

namespace Akavache.Sqlite3.Internal
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
    }

    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class SQLiteConnection : IDisposable
    {
        private readonly SQLite.SQLiteConnection connection;

        public SQLiteConnection(string databasePath)
        {
            this.connection = new SQLite.SQLiteConnection(databasePath);
        }

        public int Execute(string query, params object[] args) => Translate(() => this.connection.Execute(query, args));

        public T ExecuteScalar<T>(string query, params object[] args) => Translate(() => this.connection.ExecuteScalar<T>(query, args));

        public int CreateTable<T>()
        {
            var properties = Columns(typeof(T));
            // Every type other than string, byte[] and DateTime gets the column type integer here,
            // whereas sqlite-net gives float and double columns the type float.
            var columns = properties.Select(p => $"\"{p.Name}\" {SqlType(p.PropertyType)}{(p.IsDefined(typeof(PrimaryKeyAttribute)) ? " primary key not null" : string.Empty)}");
            // Because of "if not exists", an existing table keeps its old columns, whereas
            // sqlite-net's CreateTable also adds columns for new properties.
            var result = this.Execute($"create table if not exists \"{typeof(T).Name}\" ({string.Join(", ", columns)})");
            foreach (var indexed in properties.Where(p => p.IsDefined(typeof(IndexedAttribute))))
            {
                this.Execute($"create index if not exists \"{typeof(T).Name}_{indexed.Name}\" on \"{typeof(T).Name}\" (\"{indexed.Name}\")");
            }

            return result;
        }

        public int Insert(object obj)
        {
            var properties = Columns(obj.GetType());
            var values = properties.Select(p => p.GetValue(obj) is DateTime date ? date.Ticks : p.GetValue(obj)).ToArray();
            return this.Execute(
                $"insert into \"{obj.GetType().Name}\" ({string.Join(", ", properties.Select(p => $"\"{p.Name}\""))}) values ({string.Join(", ", properties.Select(_ => "?"))})",
                values);
        }

        public void Dispose() => this.connection.Dispose();

        private static PropertyInfo[] Columns(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        private static string SqlType(Type type)
        {
            return type == typeof(string) ? "varchar" : type == typeof(byte[]) ? "blob" : type == typeof(DateTime) ? "bigint" : "integer";
        }

        private static T Translate<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (SQLite.SQLiteException e)
            {
                throw new SQLiteException(e.Message, e);
            }
        }
    }
}
