/*
 * Lets a payment plugin's storefront pages run as a phone order's customer when the request comes
 * from this host's phone-order pay page. GetOnBehalfCustomerAsync reads the order GUID from the
 * Referer header and loads the order. It then checks settings, order status, store, the payment
 * plugin, the customer's state and the caller's authorization, and writes markers into
 * HttpContext.Items. When it returns a customer, OnActionExecutionAsync runs the action under that
 * customer through ICustomerContextSwitcher and also stores the customer in Items.
 * OnResultExecutionAsync reads that item and switches again while the result executes, so it only
 * acts after the action stage has set it.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Plugins;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters
{
    public class PhoneOrderPaymentContextFilter : IAsyncActionFilter, IAsyncResultFilter
    {
        /// <summary>
        /// Matched case-insensitively anywhere in the Referer, not only at the start of the path.
        /// </summary>
        private const string PhoneOrderPayActionPath = "/phoneorder/pay/";

        private static Guid? TryParsePhoneOrderGuid(HttpRequest request)
        {
            var refererHeaderValue = request?.Headers.Referer.ToString();
            if (string.IsNullOrEmpty(refererHeaderValue))
                return null;

            var payActionIndex = refererHeaderValue.IndexOf(PhoneOrderPayActionPath, StringComparison.OrdinalIgnoreCase);
            if (payActionIndex < 0)
                return null;

            // Only absolute Referers whose host name equals the request's host are accepted; ports
            // are not part of either Host value.
            if (!Uri.TryCreate(refererHeaderValue, UriKind.Absolute, out var refererUri) || !string.Equals(refererUri.Host, request.Host.Host, StringComparison.OrdinalIgnoreCase))
                return null;

            var guidString = refererHeaderValue[(payActionIndex + PhoneOrderPayActionPath.Length)..];
            var guidEndIndex = guidString.IndexOfAny(new[] { '/', '?', '#' });
            if (guidEndIndex >= 0)
                guidString = guidString[..guidEndIndex];

            return Guid.TryParse(guidString, out var phoneOrderGuid) ? phoneOrderGuid : null;
        }

        private static async Task<Nop.Core.Domain.Customers.Customer> GetOnBehalfCustomerAsync(ActionExecutingContext context)
        {
            if (TryParsePhoneOrderGuid(context.HttpContext.Request) is not { } phoneOrderGuid)
                return null;

            if (context.ActionDescriptor is not ControllerActionDescriptor actionDescriptor)
                return null;

            // On-behalf mode is refused for this plugin's own controllers, the phone-order admin
            // area and admin controllers. It is also refused before the database is installed,
            // which is checked before any settings or data are read.
            if (actionDescriptor.ControllerTypeInfo.Assembly == typeof(PhoneOrderPaymentContextFilter).Assembly ||
                string.Equals(context.RouteData.Values[PhoneAndManualOrdersDefaults.RouteAreaKeyName]?.ToString(),
                    PhoneAndManualOrdersDefaults.PhoneOrderAdminAreaName, StringComparison.InvariantCultureIgnoreCase) ||
                typeof(BaseAdminController).IsAssignableFrom(actionDescriptor.ControllerTypeInfo) ||
                !DataSettingsManager.IsDatabaseInstalled())
            {
                return null;
            }

            var services = context.HttpContext.RequestServices;
            var phoneOrderSettings = services.GetRequiredService<PhoneAndManualOrdersSettings>();
            if (!phoneOrderSettings.Enabled)
                return null;

            var phoneOrder = await services.GetRequiredService<IPhoneOrderService>().GetPhoneOrderByGuidAsync(phoneOrderGuid);
            if (phoneOrder == null)
                return null;

            var currentStore = await services.GetRequiredService<IStoreContext>().GetCurrentStoreAsync();
            // Only orders awaiting payment, belonging to the current store and with a chosen
            // payment method qualify.
            if (phoneOrder.Status != PhoneOrderStatus.AwaitingPayment ||
                phoneOrder.StoreId != currentStore.Id ||
                string.IsNullOrEmpty(phoneOrder.PaymentMethodSystemName))
            {
                return null;
            }

            var paymentMethod = await services.GetRequiredService<IPaymentPluginManager>().LoadPluginBySystemNameAsync(phoneOrder.PaymentMethodSystemName);
            var phoneOrderProcessingService = services.GetRequiredService<IPhoneOrderProcessingService>();
            // The payment plugin must come from the same assembly as the controller serving this
            // request. This confines on-behalf execution to that plugin's own controllers. The
            // plugin must also support either the phone-order payment page or admin payment.
            if (paymentMethod == null ||
                paymentMethod.GetType().Assembly != actionDescriptor.ControllerTypeInfo.Assembly ||
                (!phoneOrderProcessingService.SupportsPhoneOrderPaymentPage(paymentMethod) &&
                 !phoneOrderProcessingService.SupportsAdminPhoneOrderPayment(paymentMethod)))
            {
                return null;
            }

            var customerService = services.GetRequiredService<ICustomerService>();
            var phoneOrderCustomer = await customerService.GetCustomerByIdAsync(phoneOrder.CustomerId);
            var currentCustomer = await services.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
            if (phoneOrderCustomer == null || phoneOrderCustomer.Deleted || !phoneOrderCustomer.Active || phoneOrderCustomer.RequireReLogin || currentCustomer == null)
                return null;

            // When the buyer is already signed in as the order's customer, no switch is needed.
            // Payment methods are still restricted and the order id is recorded, but null is
            // returned, so no on-behalf marker is set.
            if (currentCustomer.Id == phoneOrderCustomer.Id)
            {
                phoneOrderProcessingService.UsePhoneOrderOnlyPaymentMethods();
                context.HttpContext.Items[PhoneAndManualOrdersDefaults.PhoneOrderCustomValueName] = phoneOrder.Id;
                return null;
            }

            var isCurrentCustomerRegistered = await customerService.IsRegisteredAsync(currentCustomer, true);
            // Managing any phone order requires the current customer to be registered and to hold
            // the CreateOrders permission.
            var canManageAnyPhoneOrder = isCurrentCustomerRegistered && await services.GetRequiredService<IPermissionService>().AuthorizeAsync(Security.PhoneAndManualOrdersPermissionProvider.CreateOrders.SystemName, currentCustomer);
            // Pay-by-admin orders need a manager and the AllowPayByAdmin setting. Link payments
            // need an unexpired link, where a null expiry never expires, plus one of three things:
            // a manager, no login requirement, or an order customer who is not registered.
            // Example: a registered order customer, PaymentLinkRequireLogin on, and a guest caller
            // gives false, so the method returns null.
            var authorized = phoneOrder.PaymentMode == PhoneOrderPaymentMode.PayByAdmin
                    ? canManageAnyPhoneOrder && phoneOrderSettings.AllowPayByAdmin
                    : (phoneOrder.LinkExpiresOnUtc == null || phoneOrder.LinkExpiresOnUtc >= DateTime.UtcNow) &&
                      (canManageAnyPhoneOrder || !phoneOrderSettings.PaymentLinkRequireLogin || !await customerService.IsRegisteredAsync(phoneOrderCustomer, true));
            if (!authorized)
                return null;

            phoneOrderProcessingService.UsePhoneOrderOnlyPaymentMethods();

            // These Items markers are the only record of on-behalf mode. The MOTO flag is added
            // only for pay-by-admin orders.
            context.HttpContext.Items[PhoneAndManualOrdersDefaults.PhoneOrderCustomValueName] = phoneOrder.Id;
            context.HttpContext.Items[PhoneAndManualOrdersDefaults.OnBehalfItemName] = true;
            if (phoneOrder.PaymentMode == PhoneOrderPaymentMode.PayByAdmin && canManageAnyPhoneOrder)
                context.HttpContext.Items[PhoneAndManualOrdersDefaults.MotoCustomValueName] = true;
            return phoneOrderCustomer;
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var phoneOrderCustomer = await GetOnBehalfCustomerAsync(context);
            if (phoneOrderCustomer == null)
            {
                // Without an on-behalf customer, the action runs unchanged.
                await next();
                return;
            }

            // Stored so the result filter can switch to the same customer without repeating the
            // checks.
            context.HttpContext.Items[PhoneAndManualOrdersDefaults.ContextCustomerItemName] = phoneOrderCustomer;
            var services = context.HttpContext.RequestServices;
            // The currency is applied and next() is awaited inside the delegate, so both happen
            // while the switcher has the phone-order customer in place.
            await services.GetRequiredService<ICustomerContextSwitcher>().RunAsAsync(phoneOrderCustomer, async () =>
            {
                var currentStore = await services.GetRequiredService<IStoreContext>().GetCurrentStoreAsync();
                await services.GetRequiredService<IPhoneOrderProcessingService>()
                    .UseOrderCurrencyInWorkContextAsync(phoneOrderCustomer, currentStore.Id);
                await next();
            });
        }

        public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
        {
            // The item is missing when the action stage returned no customer, so the result runs
            // normally.
            if (context.HttpContext.Items[PhoneAndManualOrdersDefaults.ContextCustomerItemName] is not Nop.Core.Domain.Customers.Customer contextCustomer)
            {
                await next();
                return;
            }

            // The result, for example view rendering, also executes as the phone-order customer,
            // matching the action stage.
            await context.HttpContext.RequestServices.GetRequiredService<ICustomerContextSwitcher>()
                .RunAsAsync(contextCustomer, async () => await next());
        }
    }
}
