/*
 * Renders the plugin's phone order buttons into two admin widget zones: the customer details
 * buttons and the order list buttons. InvokeAsync returns empty content unless the plugin is
 * enabled, the current user has the create-orders permission and no vendor is signed in. On the
 * customer details page, the customer model passed as additional data supplies the customer id
 * given to the view. On the order list, the view receives 0.
 */
using Nop.Core;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Components
{
    [ViewComponent(Name = "MelveVoPhoneOrderButtons")]
    public class PhoneOrderButtonsViewComponent : NopViewComponent
    {
        private readonly IPermissionService _permissionService;
        private readonly IWorkContext _workContext;
        private readonly PhoneAndManualOrdersSettings _pluginSettings;

        public PhoneOrderButtonsViewComponent(IPermissionService permissionService, IWorkContext workContext, PhoneAndManualOrdersSettings pluginSettings)
        {
            _permissionService = permissionService;
            _workContext = workContext;
            _pluginSettings = pluginSettings;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (!_pluginSettings.Enabled || string.IsNullOrEmpty(widgetZone))
            {
                return Content(string.Empty);
            }

            if (!await _permissionService.AuthorizeAsync(Security.PhoneAndManualOrdersPermissionProvider.CreateOrders))
            {
                return Content(string.Empty);
            }

            // Vendor accounts never see the buttons.
            var currentVendor = await _workContext.GetCurrentVendorAsync();
            if (currentVendor != null)
            {
                return Content(string.Empty);
            }

            var customerId = 0;
            if (widgetZone.Equals(AdminWidgetZones.CustomerDetailsButtons))
            {
                // If the model is not a customer model, or its Id is 0, nothing is rendered, so
                // this zone only ever passes a real customer id to the view.
                if (additionalData is not CustomerModel customerModel || customerModel.Id == 0)
                {
                    return Content(string.Empty);
                }

                customerId = customerModel.Id;
            }
            else if (!widgetZone.Equals(AdminWidgetZones.OrderListButtons))
            {
                return Content(string.Empty);
            }

            return View(PluginDefaults.COMPONENT_BUTTONS, customerId);
        }
    }
}
