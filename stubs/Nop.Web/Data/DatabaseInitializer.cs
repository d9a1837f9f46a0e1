// Stand-in for the host (nopCommerce): creates the SQLite database from the entity classes and fills it from App_Data/seed.json. Not the real host.
using System.Collections;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Nop.Data.Mapping;

namespace Nop.Data
{
    public static class DatabaseInitializer
    {
        private static void CreateTable<T>(DataConnection connection) => connection.CreateTable<T>();

        private static void InsertRows<T>(DataConnection connection, IEnumerable rows)
        {
            foreach (T row in rows)
                connection.Insert(row);
        }

        private static void Call(string method, Type type, params object[] arguments) =>
            typeof(DatabaseInitializer).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .MakeGenericMethod(type).Invoke(null, arguments);

        private static DataConnection Open(string connectionString, List<Type> types, bool identity) =>
            DataConnectionScope.Open(connectionString, new LinqToDB.Mapping.MappingSchema(types.Select(t => NopMappingSchema.GetSchema(t, identity)).ToArray()));

        public static void EnsureCreated(IServiceProvider services)
        {
            var connectionString = DataSettingsManager.GetConnectionString(services);
            var file = new SqliteConnectionStringBuilder(connectionString).DataSource;
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var root = ((IHostEnvironment)services.GetService(typeof(IHostEnvironment)))?.ContentRootPath ?? AppContext.BaseDirectory;
                var seedFile = Path.Combine(root, "App_Data", "seed.json");
                var types = NopMappingSchema.HostEntityTypes().ToList();
                try
                {
                    using (var connection = Open(connectionString, types, true))
                        foreach (var type in types)
                            Call(nameof(CreateTable), type, connection);

                    if (File.Exists(seedFile))
                    {
                        using var connection = Open(connectionString, types, false);
                        using var transaction = connection.BeginTransaction();
                        foreach (var (name, rows) in JObject.Parse(File.ReadAllText(seedFile)))
                        {
                            var type = types.FirstOrDefault(t => t.Name == name) ?? throw new InvalidOperationException($"seed.json: no entity type {name}");
                            Call(nameof(InsertRows), type, connection, rows.ToObject(typeof(List<>).MakeGenericType(type)));
                        }
                        transaction.Commit();
                    }
                }
                catch
                {
                    SqliteConnection.ClearAllPools();
                    File.Delete(file);
                    throw;
                }
            }
            DataSettingsManager.SetInstalled(connectionString);
        }
    }
}
