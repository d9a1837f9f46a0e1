// Stand-in for the host (nopCommerce): FluentMigrator helpers and the plug-in migration runner. Not the real host.
using System.Globalization;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoDependencies,
        Installation,
        Update
    }

    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }
}

namespace Nop.Data
{
    using Nop.Data.Migrations;

    public static class MigrationManager
    {
        private static void Run(Assembly assembly, bool up)
        {
            var migrations = assembly.GetTypes()
                .Select(t => (Type: t, Attribute: t.GetCustomAttribute<NopMigrationAttribute>()))
                .Where(m => m.Attribute?.TargetMigrationProcess == MigrationProcessType.Installation && typeof(IMigration).IsAssignableFrom(m.Type))
                .OrderBy(m => m.Attribute.Version).Select(m => (IMigration)Activator.CreateInstance(m.Type)).ToList();
            if (!up)
                migrations.Reverse();

            using var services = new ServiceCollection().AddFluentMigratorCore()
                .ConfigureRunner(r => r.AddSQLite().WithGlobalConnectionString(DataSettingsManager.ConnectionString).ScanIn(assembly).For.Migrations())
                .BuildServiceProvider(false);
            using var scope = services.CreateScope();
            var runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
            foreach (var migration in migrations)
            {
                if (up)
                    runner.Up(migration);
                else
                    runner.Down(migration);
            }
        }

        /// <summary>
        /// Takes no process type and runs only Installation migrations; nopCommerce's
        /// ApplyUpMigrations also accepts a process type such as Update.
        /// </summary>
        public static void ApplyUpMigrations(Assembly assembly) => Run(assembly, true);

        public static void ApplyDownMigrations(Assembly assembly) => Run(assembly, false);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            var type = typeof(TEntity);
            var table = (CreateTableExpressionBuilder)expressionRoot.Table(NopMappingSchema.GetTableName(type));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();
            if (NopMappingSchema.FindBuilder(type) is { } builderType)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);

            foreach (var property in NopMappingSchema.GetMappedProperties(type))
            {
                var name = NopMappingSchema.GetColumnName(type, property.Name);
                if (table.Expression.Columns.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = table.WithColumn(name);
                var typed = propertyType == typeof(string) ? column.AsString(int.MaxValue)
                    : propertyType == typeof(bool) ? column.AsBoolean()
                    : propertyType == typeof(decimal) ? column.AsDecimal(18, 4)
                    : propertyType == typeof(DateTime) ? column.AsDateTime2()
                    : propertyType == typeof(Guid) ? column.AsGuid()
                    : propertyType == typeof(long) ? column.AsInt64()
                    : propertyType == typeof(byte[]) ? column.AsBinary(int.MaxValue)
                    : propertyType == typeof(double) || propertyType == typeof(float) ? column.AsDouble()
                    : column.AsInt32();
                if (!property.PropertyType.IsValueType || propertyType != property.PropertyType)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}
