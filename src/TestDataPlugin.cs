/*
 * Reports the licence state of the configured serial number and the localized message that goes
 * with it. A blank serial gives Unregistered without calling LicenseServerClient; otherwise its
 * verification result chooses between Registered and BadSerialNumber.
 */
using LicenseServer;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public class TestDataPlugin
    {
        private readonly ILocalizationService _localizationService;
        private readonly PhoneAndManualOrdersSettings _settings;

        public TestDataPlugin(ILocalizationService localizationService, PhoneAndManualOrdersSettings settings)
        {
            _localizationService = localizationService;
            _settings = settings;
        }

        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            if (string.IsNullOrWhiteSpace(_settings.SerialNumber))
                return LicenseStatus.Unregistered;

            return await LicenseServerClient.VerifySerialNumberAsync(_settings.SerialNumber, PluginLog.SystemName)
                ? LicenseStatus.Registered
                : LicenseStatus.BadSerialNumber;
        }

        public async Task<string> GetMessageAboutLicenceAsync()
        {
            var status = await GetLicenseStatusAsync();
            if (status == LicenseStatus.Registered)
                return string.Empty;

            // The resource key is built from the enum name; for example, BadSerialNumber looks up
            // MelveVo.PhoneAndManualOrders.Licence.BadSerialNumber. Registered returns an empty
            // string instead.
            return await _localizationService.GetResourceAsync($"MelveVo.PhoneAndManualOrders.Licence.{status}");
        }
    }
}
