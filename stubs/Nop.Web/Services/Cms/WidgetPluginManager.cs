// Stand-in for the host (nopCommerce): widget plug-ins and the manager that finds the active ones for a widget zone. Not the real host.
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Services.Plugins;

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        bool HideInWidgetList { get; }
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
    }

    public interface IWidgetPluginManager
    {
        Task<IList<IWidgetPlugin>> LoadActivePluginsAsync(Customer customer = null, int storeId = 0, string widgetZone = null);
    }

    public class WidgetPluginManager : IWidgetPluginManager
    {
        private readonly IServiceProvider _services;
        private readonly WidgetSettings _widgetSettings;

        public WidgetPluginManager(IServiceProvider services, WidgetSettings widgetSettings)
        {
            _services = services;
            _widgetSettings = widgetSettings;
        }

        public async Task<IList<IWidgetPlugin>> LoadActivePluginsAsync(Customer customer = null, int storeId = 0, string widgetZone = null)
        {
            var result = new List<IWidgetPlugin>();
            // This stub ignores customer and storeId. nopCommerce also drops plug-ins that are
            // limited to other stores or customer roles.
            foreach (var descriptor in PluginRegistry.Plugins.Where(d => d.Installed && typeof(IWidgetPlugin).IsAssignableFrom(d.PluginType)
                && _widgetSettings.ActiveWidgetSystemNames.Contains(d.SystemName, StringComparer.InvariantCultureIgnoreCase)).OrderBy(d => d.DisplayOrder))
            {
                var plugin = (IWidgetPlugin)descriptor.Instance(_services);
                if (string.IsNullOrEmpty(widgetZone)
                    || (await plugin.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
                    result.Add(plugin);
            }
            return result;
        }
    }
}
