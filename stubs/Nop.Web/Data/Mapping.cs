// Stand-in for the host (nopCommerce): entity-to-table mapping for linq2db. Not the real host.
using System.Collections.Concurrent;
using System.Reflection;
using FluentMigrator.Builders.Create.Table;
using LinqToDB.Mapping;
using Nop.Core;

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    public static class NopMappingSchema
    {
        private static readonly ConcurrentDictionary<(Type, bool), MappingSchema> _schemas = new();

        private static (int Count, List<INameCompatibility> Items) _nameCompatibilities;

        private static List<INameCompatibility> NameCompatibilities()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (_nameCompatibilities.Count != assemblies.Length)
            {
                var host = typeof(INameCompatibility).Assembly;
                _nameCompatibilities = (assemblies.Length, assemblies
                    .Where(a => !a.IsDynamic && (a == host || a.GetReferencedAssemblies().Any(r => r.Name == host.GetName().Name)))
                    .SelectMany(a =>
                    {
                        try { return a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
                    })
                    .Where(t => typeof(INameCompatibility).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                    .Select(t => (INameCompatibility)Activator.CreateInstance(t)).ToList());
            }
            return _nameCompatibilities.Items;
        }

        public static string GetTableName(Type type) =>
            NameCompatibilities().Select(n => n.TableNames.GetValueOrDefault(type)).FirstOrDefault(n => n != null) ?? type.Name;

        public static string GetColumnName(Type type, string property) =>
            NameCompatibilities().Select(n => n.ColumnName.GetValueOrDefault((type, property))).FirstOrDefault(n => n != null) ?? property;

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return !type.IsEnum && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]));
        }

        public static IEnumerable<PropertyInfo> GetMappedProperties(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType));

        public static IEnumerable<Type> HostEntityTypes() => typeof(NopMappingSchema).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(BaseEntity).IsAssignableFrom(t));

        public static MappingSchema GetSchema(Type type, bool identity = true) => _schemas.GetOrAdd((type, identity), key =>
        {
            var schema = new MappingSchema();
            var builder = new FluentMappingBuilder(schema);
            builder.HasAttribute(type, new TableAttribute(GetTableName(type)) { IsColumnAttributeRequired = true });
            foreach (var property in GetMappedProperties(type))
                builder.HasAttribute(property, new ColumnAttribute(GetColumnName(type, property.Name))
                {
                    IsPrimaryKey = property.Name == nameof(BaseEntity.Id),
                    IsIdentity = identity && property.Name == nameof(BaseEntity.Id),
                    CanBeNull = !property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null
                });
            builder.Build();
            return schema;
        });

        internal static Type FindBuilder(Type entityType) => entityType.Assembly.GetTypes()
            .FirstOrDefault(t => !t.IsAbstract && typeof(Builders.NopEntityBuilder<>).MakeGenericType(entityType).IsAssignableFrom(t));
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}
