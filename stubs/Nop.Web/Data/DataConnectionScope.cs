// Stand-in for the host (nopCommerce): one linq2db connection per DI scope. Not the real host.
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Microsoft.Data.Sqlite;
using Nop.Data.Mapping;

namespace Nop.Data
{
    public sealed class DataConnectionScope : IDisposable
    {
        private readonly string _connectionString;
        private readonly HashSet<Type> _mapped = new();
        private DataConnection _connection;

        public DataConnectionScope(IServiceProvider services)
        {
            _connectionString = DataSettingsManager.GetConnectionString(services);
        }

        private static readonly Lazy<MappingSchema> _hostSchema = new(() =>
            new MappingSchema(NopMappingSchema.HostEntityTypes().Select(t => NopMappingSchema.GetSchema(t)).ToArray()));

        public static DataConnection Open(string connectionString, MappingSchema schema) =>
            new(new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft).UseMappingSchema(schema));

        public DataConnection For(Type type)
        {
            if (_connection == null)
            {
                _mapped.UnionWith(NopMappingSchema.HostEntityTypes());
                _connection = Open(_connectionString, _hostSchema.Value);
            }
            if (_mapped.Add(type))
                _connection.AddMappingSchema(NopMappingSchema.GetSchema(type));
            return _connection;
        }

        public void Dispose() => _connection?.Dispose();
    }

    public static class DataSettingsManager
    {
        private static bool _installed;

        public static string ConnectionString { get; private set; }

        /// <summary>
        /// Gives true only after SetInstalled has run in this process; nopCommerce instead decides
        /// from whether its saved data settings hold a connection string.
        /// </summary>
        public static bool IsDatabaseInstalled() => _installed;

        internal static void SetInstalled(string connectionString)
        {
            ConnectionString = connectionString;
            _installed = true;
        }

        public static string GetConnectionString(IServiceProvider services)
        {
            var configuration = (IConfiguration)services.GetService(typeof(IConfiguration));
            var environment = (IHostEnvironment)services.GetService(typeof(IHostEnvironment));
            var builder = new SqliteConnectionStringBuilder(configuration?["ConnectionStrings:Store"] ?? "Data Source=App_Data/store.db");
            if (builder.DataSource != ":memory:" && !Path.IsPathRooted(builder.DataSource))
                builder.DataSource = Path.Combine(environment?.ContentRootPath ?? AppContext.BaseDirectory, builder.DataSource);
            return builder.ToString();
        }
    }
}
