// Stand-in for the host (nopCommerce): loads plug-ins from Plugins/*/plugin.json, registers their parts, installs, updates and uninstalls them. Not the real host.
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Razor.RuntimeCompilation;
using Newtonsoft.Json.Linq;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Infrastructure
{
    public static class PluginHost
    {
        private const string InstalledSettingName = "installedplugins";
        private static readonly List<INopStartup> Startups = new();
        private static readonly List<Type> RouteProviders = new();

        public static void Load(WebApplicationBuilder builder, IMvcBuilder mvc)
        {
            PluginRegistry.Plugins.Clear();
            Startups.Clear();
            RouteProviders.Clear();
            var services = builder.Services;
            var assemblies = new List<Assembly> { typeof(PluginHost).Assembly };
            var pluginsDir = Path.Combine(builder.Environment.ContentRootPath, "Plugins");
            var jsons = Directory.Exists(pluginsDir) ? Directory.GetFiles(pluginsDir, "plugin.json", SearchOption.AllDirectories) : [];
            foreach (var json in jsons)
            {
                // The host also reads fields such as SupportedVersions and refuses a plug-in built
                // for another host version. This stub reads only the fields used below and checks
                // no version.
                var info = JObject.Parse(File.ReadAllText(json));
                var file = Path.Combine(Path.GetDirectoryName(json), (string)info["FileName"]);
                var name = AssemblyName.GetAssemblyName(file).Name;
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? LoadAssembly(name, file);
                var pluginType = assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t));
                if (pluginType == null)
                    continue;
                assemblies.Add(assembly);
                mvc.ConfigureApplicationPartManager(m => m.ApplicationParts.Add(new PluginPart(assembly)));
                services.Configure<MvcRazorRuntimeCompilationOptions>(o => o.AdditionalReferencePaths.Add(assembly.Location));
                services.AddScoped(pluginType);
                PluginRegistry.Plugins.Add(new PluginDescriptor
                {
                    SystemName = (string)info["SystemName"],
                    FriendlyName = (string)info["FriendlyName"],
                    Version = (string)info["Version"],
                    Group = (string)info["Group"],
                    Author = (string)info["Author"],
                    Description = (string)info["Description"],
                    DisplayOrder = (int?)info["DisplayOrder"] ?? 0,
                    FileName = file,
                    PluginType = pluginType
                });
                var hostServices = services.ToList();
                foreach (var startup in Types<INopStartup>(assembly).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order))
                {
                    startup.ConfigureServices(services, builder.Configuration);
                    Startups.Add(startup);
                }
                // the plug-in's own class in place of a host service, the host's own while the plug-in is not installed
                foreach (var added in services.Except(hostServices).Where(d => d.ImplementationType?.Assembly == assembly).ToList())
                    if (hostServices.LastOrDefault(d => d.ServiceType == added.ServiceType)?.ImplementationType is { } hostType)
                        services[services.IndexOf(added)] = new ServiceDescriptor(added.ServiceType,
                            sp => ActivatorUtilities.CreateInstance(sp, PluginRegistry.IsUninstalled(added.ImplementationType) ? hostType : added.ImplementationType), added.Lifetime);
                RouteProviders.AddRange(Types<IRouteProvider>(assembly));
            }

            services.Configure<MvcRazorRuntimeCompilationOptions>(o => o.AdditionalReferencePaths.Add(typeof(PluginHost).Assembly.Location));
            services.PostConfigure<MvcOptions>(o =>
            {
                for (var i = 0; i < o.Filters.Count; i++)
                    if (o.Filters[i] is TypeFilterAttribute filter && PluginRegistry.PluginOf(filter.ImplementationType) != null)
                        o.Filters[i] = new PluginFilter(filter);
            });
            foreach (var assembly in assemblies)
            {
                foreach (var type in Types<ISettings>(assembly))
                    services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSetting(type));
                foreach (var type in Types<object>(assembly))
                    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                        services.AddScoped(consumer, type);
            }
        }

        private sealed class PluginPart(Assembly assembly) : ApplicationPart, IApplicationPartTypeProvider
        {
            public override string Name => assembly.GetName().Name;
            public IEnumerable<TypeInfo> Types => assembly.DefinedTypes;
        }

        // a plug-in's global filter: runs while the plug-in is installed
        private sealed class PluginFilter(TypeFilterAttribute filter) : IFilterFactory, IOrderedFilter
        {
            public bool IsReusable => false;
            public int Order => filter.Order;
            public IFilterMetadata CreateInstance(IServiceProvider services) =>
                PluginRegistry.IsUninstalled(filter.ImplementationType) ? new NoFilter() : filter.CreateInstance(services);
        }

        private sealed class NoFilter : IFilterMetadata
        {
        }

        private static Assembly LoadAssembly(string name, string file)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(file);
            }
        }

        private static IEnumerable<Type> Types<T>(Assembly assembly) =>
            assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(T).IsAssignableFrom(t));

        public static void Configure(WebApplication app)
        {
            // an uninstalled plug-in's pages are not served
            app.Use(async (context, next) =>
            {
                if (context.GetEndpoint()?.Metadata.GetMetadata<ControllerActionDescriptor>() is { } action && PluginRegistry.IsUninstalled(action.ControllerTypeInfo))
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                else
                    await next();
            });
            foreach (var startup in Startups.OrderBy(s => s.Order))
                startup.Configure(app);
        }

        public static void MapRoutes(WebApplication app)
        {
            foreach (var provider in RouteProviders.Select(t => (IRouteProvider)ActivatorUtilities.CreateInstance(app.Services, t)).OrderByDescending(p => p.Priority))
                provider.RegisterRoutes(app);
        }

        /// <summary>
        /// The host keeps its list of installed plug-ins in a JSON file under App_Data. This stub
        /// keeps it in one setting row of store 0, as comma-separated name:version pairs.
        /// </summary>
        private static async Task<(IRepository<Setting> repository, Setting row, Dictionary<string, string> installed)> ReadAsync(IServiceProvider services)
        {
            var repository = services.GetRequiredService<IRepository<Setting>>();
            var row = await repository.Table.FirstOrDefaultAsync(s => s.Name == InstalledSettingName && s.StoreId == 0);
            var installed = (row?.Value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(':')).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            return (repository, row, installed);
        }

        private static async Task SaveAsync(IServiceProvider services, string systemName, string version)
        {
            var (repository, row, installed) = await ReadAsync(services);
            if (version == null)
                installed.Remove(systemName);
            else
                installed[systemName] = version;
            var value = string.Join(",", installed.Select(p => $"{p.Key}:{p.Value}"));
            if (row == null)
                await repository.InsertAsync(new Setting { Name = InstalledSettingName, Value = value });
            else
            {
                row.Value = value;
                await repository.UpdateAsync(row);
            }
        }

        public static async Task InstallPendingAsync(IServiceProvider services)
        {
            var (_, row, installed) = await ReadAsync(services);
            foreach (var descriptor in PluginRegistry.Plugins)
            {
                if (!installed.TryGetValue(descriptor.SystemName, out var version))
                {
                    // a new database gets every plug-in; one missing from the record later was uninstalled and stays so
                    if (row == null)
                        await InstallAsync(descriptor, services);
                    continue;
                }
                descriptor.Installed = true;
                if (int.TryParse(version, out var old) && int.TryParse(descriptor.Version, out var current) ? old < current
                    : string.Compare(version, descriptor.Version, StringComparison.Ordinal) < 0)
                {
                    await descriptor.Instance(services).UpdateAsync(version, descriptor.Version);
                    await SaveAsync(services, descriptor.SystemName, descriptor.Version);
                }
            }
        }

        public static async Task InstallAsync(PluginDescriptor descriptor, IServiceProvider services)
        {
            MigrationManager.ApplyUpMigrations(descriptor.PluginType.Assembly);
            await descriptor.Instance(services).InstallAsync();
            await SaveAsync(services, descriptor.SystemName, descriptor.Version);
            descriptor.Installed = true;
        }

        public static async Task UninstallAsync(PluginDescriptor descriptor, IServiceProvider services)
        {
            await descriptor.Instance(services).UninstallAsync();
            MigrationManager.ApplyDownMigrations(descriptor.PluginType.Assembly);
            await SaveAsync(services, descriptor.SystemName, null);
            descriptor.Installed = false;
        }
    }
}
