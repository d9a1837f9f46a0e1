// Stand-in for the host (nopCommerce): settings stored as Setting rows ("<class>.<property>", lower-case). Not the real host.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        ISettings LoadSetting(Type type);
        Task SaveSettingAsync<T>(T settings) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
    }

    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository)
        {
            _settingRepository = settingRepository;
        }

        private static IEnumerable<PropertyInfo> Properties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);

        private static string Key(Type type, PropertyInfo property) => $"{type.Name}.{property.Name}".ToLowerInvariant();

        private static object Parse(string value, Type type)
        {
            if (type == typeof(string))
                return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (value ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    list.Add(Parse(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (Nullable.GetUnderlyingType(type) is { } underlying)
                return string.IsNullOrEmpty(value) ? null : Parse(value, underlying);
            return type.IsEnum ? Enum.Parse(type, value, true) : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        private static string Format(object value) => value switch
        {
            null => "",
            string s => s,
            IEnumerable items => string.Join(",", items.Cast<object>().Select(Format)),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        private async Task<Dictionary<string, Setting>> GetRowsAsync(Type type)
        {
            var prefix = type.Name.ToLowerInvariant() + ".";
            // This stub reads and writes only shared rows with StoreId 0. nopCommerce's loaders
            // and savers also take a store id, and loading falls back to the shared value.
            var rows = await _settingRepository.Table.Where(s => s.StoreId == 0 && s.Name.StartsWith(prefix)).ToListAsync();
            return rows.GroupBy(s => s.Name.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
        }

        private static ISettings Fill(Type type, Dictionary<string, Setting> rows)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in Properties(type))
            {
                if (!rows.TryGetValue(Key(type, property), out var row))
                    continue;
                try
                {
                    property.SetValue(settings, Parse(row.Value, property.PropertyType));
                }
                catch (Exception e) when (e is FormatException or NotSupportedException or ArgumentException)
                {
                }
            }
            return settings;
        }

        public async Task<T> LoadSettingAsync<T>() where T : ISettings, new() => (T)Fill(typeof(T), await GetRowsAsync(typeof(T)));

        public ISettings LoadSetting(Type type) => Fill(type, GetRowsAsync(type).GetAwaiter().GetResult());

        public async Task SaveSettingAsync<T>(T settings) where T : ISettings, new()
        {
            var rows = await GetRowsAsync(typeof(T));
            foreach (var property in Properties(typeof(T)))
            {
                var key = Key(typeof(T), property);
                var value = Format(property.GetValue(settings));
                if (!rows.TryGetValue(key, out var row))
                    await _settingRepository.InsertAsync(new Setting { Name = key, Value = value, StoreId = 0 });
                else if (row.Value != value)
                {
                    row.Value = value;
                    await _settingRepository.UpdateAsync(row);
                }
            }
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var keys = Properties(typeof(T)).Select(p => Key(typeof(T), p)).ToHashSet();
            var rows = await GetRowsAsync(typeof(T));
            // This stub deletes only store 0 rows. nopCommerce deletes the matching rows of every
            // store.
            await _settingRepository.DeleteAsync(rows.Where(r => keys.Contains(r.Key)).Select(r => r.Value).ToList());
        }
    }
}
