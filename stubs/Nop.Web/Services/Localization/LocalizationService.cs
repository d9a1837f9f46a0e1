// Stand-in for the host (nopCommerce): locale string resources and localized entity properties. Not the real host.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Logging;
using ILogger = Nop.Services.Logging.ILogger;
using Nop.Services.Plugins;

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null)
            where TEntity : BaseEntity;
        Task<string> GetLocalizedFriendlyNameAsync<TPlugin>(TPlugin plugin, int languageId, bool returnDefaultValue = true) where TPlugin : IPlugin;
    }

    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IWorkContext _workContext;
        private readonly ILogger _logger;
        private readonly Dictionary<int, Dictionary<string, string>> _resources = new();

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository, IRepository<LocalizedProperty> localizedPropertyRepository,
            IRepository<Language> languageRepository, IWorkContext workContext, ILogger logger)
        {
            _resourceRepository = resourceRepository;
            _localizedPropertyRepository = localizedPropertyRepository;
            _languageRepository = languageRepository;
            _workContext = workContext;
            _logger = logger;
        }

        private string Find(string resourceKey, int languageId)
        {
            if (!_resources.TryGetValue(languageId, out var resources))
            {
                resources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var resource in _resourceRepository.Table.Where(r => r.LanguageId == languageId).ToList())
                    resources[resource.ResourceName.Trim()] = resource.ResourceValue;
                _resources[languageId] = resources;
            }

            return resources.GetValueOrDefault(resourceKey?.Trim() ?? string.Empty);
        }

        public async Task<string> GetResourceAsync(string resourceKey) =>
            await GetResourceAsync(resourceKey, (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0);

        public async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true)
        {
            var value = Find(resourceKey, languageId);
            if (value is not null)
                return value;

            if (logIfNotFound)
                await _logger.WarningAsync($"Resource string ({resourceKey}) is not found. Language ID = {languageId}");
            return resourceKey;
        }

        private IList<int> LanguageIds(int? languageId) =>
            languageId.HasValue ? new[] { languageId.Value } : _languageRepository.Table.Select(l => l.Id).ToList();

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            foreach (var id in LanguageIds(languageId))
            {
                var existing = _resourceRepository.Table.Where(r => r.LanguageId == id).ToList();
                foreach (var (name, value) in resources)
                {
                    var resource = existing.FirstOrDefault(r => string.Equals(r.ResourceName, name, StringComparison.OrdinalIgnoreCase));
                    if (resource is null)
                        await _resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
                    else
                    {
                        resource.ResourceValue = value;
                        await _resourceRepository.UpdateAsync(resource);
                    }
                }
            }
            _resources.Clear();
        }

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null) =>
            DeleteLocaleResourcesAsync(name => name.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase), languageId);

        public Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null) =>
            DeleteLocaleResourcesAsync(name => resourceNames.Contains(name, StringComparer.OrdinalIgnoreCase), languageId);

        private async Task DeleteLocaleResourcesAsync(Func<string, bool> match, int? languageId)
        {
            var ids = LanguageIds(languageId);
            var resources = _resourceRepository.Table.Where(r => ids.Contains(r.LanguageId)).ToList()
                .Where(r => match(r.ResourceName)).ToList();
            foreach (var resource in resources)
                await _resourceRepository.DeleteAsync(resource);
            _resources.Clear();
        }

        /// <summary>
        /// This reads the stored value even when fewer than two languages are published, whereas
        /// nopCommerce, by default, then returns the entity's own value, and for language zero
        /// skips the lookup that is made here.
        /// </summary>
        public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null)
            where TEntity : BaseEntity
        {
            ArgumentNullException.ThrowIfNull(entity);
            var property = (keySelector.Body as MemberExpression)?.Member as PropertyInfo
                ?? throw new ArgumentException($"Expression '{keySelector}' refers to a method, not a property.");
            var id = languageId ?? (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;
            var keyGroup = typeof(TEntity).Name;

            var localized = _localizedPropertyRepository.Table
                .FirstOrDefault(p => p.EntityId == entity.Id && p.LanguageId == id && p.LocaleKeyGroup == keyGroup && p.LocaleKey == property.Name)?.LocaleValue;

            return string.IsNullOrEmpty(localized)
                ? keySelector.Compile()(entity)
                : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(localized);
        }

        /// <summary>
        /// languageId is ignored and no locale resource is looked up, whereas nopCommerce first
        /// tries the plugin's localized friendly-name resource and only then falls back to the
        /// descriptor's FriendlyName.
        /// </summary>
        public Task<string> GetLocalizedFriendlyNameAsync<TPlugin>(TPlugin plugin, int languageId, bool returnDefaultValue = true) where TPlugin : IPlugin
        {
            ArgumentNullException.ThrowIfNull(plugin);
            return Task.FromResult(returnDefaultValue ? plugin.PluginDescriptor?.FriendlyName : null);
        }
    }
}
