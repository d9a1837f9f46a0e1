/*
 * Adds a warning to the admin system warnings whenever TestDataPlugin returns a licence message,
 * prefixing the text with PluginLog.SystemName.
 */
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly TestDataPlugin _testDataPlugin;

        public SystemWarningCreatedEventConsumer(TestDataPlugin testDataPlugin)
        {
            _testDataPlugin = testDataPlugin;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var result = await _testDataPlugin.GetMessageAboutLicenceAsync();
            // A null or empty message means there is nothing to report, so no warning is added.
            if (string.IsNullOrEmpty(result))
                return;

            // DontEncode is set, so the message text is passed on without encoding.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.Warning,
                Text = PluginLog.SystemName + ": " + result,
                DontEncode = true
            });
        }
    }
}
