// Stand-in for the host (nopCommerce): plug-in contracts, descriptors and the registry of loaded plug-ins (filled by Program). Not the real host.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl() => null;

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;

        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    public interface IMiscPlugin : IPlugin
    {
    }

    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public int DisplayOrder { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public bool Installed { get; set; }
        public Type PluginType { get; set; }

        public IPlugin Instance(IServiceProvider services)
        {
            var plugin = (IPlugin)ActivatorUtilities.CreateInstance(services, PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public static class PluginRegistry
    {
        public static List<PluginDescriptor> Plugins { get; } = new();

        // the loaded plug-in a type belongs to, if any
        public static PluginDescriptor PluginOf(Type type) => Plugins.FirstOrDefault(p => p.PluginType.Assembly == type.Assembly);

        // a part of a loaded plug-in that is not installed: the host calls none of it
        public static bool IsUninstalled(Type type) => PluginOf(type) is { Installed: false };
    }
}
