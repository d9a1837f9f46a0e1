using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    public static class InstallLocaleResources
    {
        private static readonly Dictionary<string, string> _resources = new()
        {
        };

        public static async Task InstallAsync()
        {
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(_resources);
        }

        public static async Task UnInstallAsync(string prefix)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            foreach (var key in _resources.Keys)
                await localizationService.DeleteLocaleResourcesAsync(key);

            await localizationService.DeleteLocaleResourcesAsync(prefix);
        }

        public static async Task UpdateAsync()
        {
            await InstallAsync();
        }
    }
}
