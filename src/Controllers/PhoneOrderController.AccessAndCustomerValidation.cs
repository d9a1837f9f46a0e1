/*
 * Guards and helpers shared by the phone order controller actions. CheckAccessAsync returns null
 * when the caller may proceed, or a localized reason when it may not. ValidateCustomerAsync
 * returns either a usable customer with a null error, or a null customer with an error text.
 * Actions call the access check first, then validate the customer, and stop when the customer is
 * null. MarkPaymentLinkSentAsync moves a phone order to awaiting payment and saves it.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Constants;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Tax;
using Nop.Web.Areas.Admin.Controllers;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

public partial class PhoneOrderController : BaseAdminController
{
    private async Task<string> CheckAccessAsync()
    {
        // Checks run in this order and the first failure wins: disabled plugin, then vendor user,
        // then licence state.
        if (!_pluginSettings.Enabled)
            return await GetResourceStringAsync(PluginKeys.AccessDeniedMessage);

        if (await _workContext.GetCurrentVendorAsync() is not null)
            return await GetResourceStringAsync(PluginKeys.VendorAdminForbiddenMessage);

        try
        {
            var licenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
            // Only an expired licence or an expired trial blocks access; any other status falls
            // through to null.
            if (licenseStatus is LicenseStatus.Expired or LicenseStatus.TrialExpired)
                return await _testDataPlugin.GetMessageAboutLicenceAsync();
        }
        catch { }

        return null;
    }

    private async Task LogDebugInfoAsync(string message)
    {
        if (_showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    private async Task<(Customer Customer, string Error)> ValidateCustomerAsync(int customerId)
    {
        // A non-positive id gives no error text, so callers fall back to their own default
        // message.
        if (customerId <= 0)
            return (null, null);

        var customer = await _customerService.GetCustomerByIdAsync(customerId);
        if (customer == null || customer.Deleted || !customer.Active || customer.IsSystemAccount)
            return (null, await GetResourceStringAsync(PluginKeys.CustomerNotFoundByIdMessage));

        // A customer with the admin role can be edited only by a current user who is also an
        // admin. The message names that customer by email, or by id when the email is empty.
        if (await _customerService.IsAdminAsync(customer, true)
            && !await _customerService.IsAdminAsync(await _workContext.GetCurrentCustomerAsync(), true))
            return (null, string.Format(await GetResourceStringAsync(PluginKeys.CustomerNotAdminMessage),
                string.IsNullOrEmpty(customer.Email) ? customer.Id.ToString() : customer.Email));

        return (customer, null);
    }

    private async Task MarkPaymentLinkSentAsync(PhoneOrder phoneOrder, bool paymentModeChanged)
    {
        // Resending in the same mode while already awaiting payment keeps the Guid; in every other
        // case a new Guid is issued.
        if (phoneOrder.Status != PhoneOrderStatus.AwaitingPayment || paymentModeChanged)
            phoneOrder.PhoneOrderGuid = Guid.NewGuid();

        phoneOrder.Status = PhoneOrderStatus.AwaitingPayment;
        phoneOrder.LinkSentOnUtc = DateTime.UtcNow;
        // A lifetime of zero or less means no expiry; with 48 hours, the link expires 48 hours
        // after now.
        phoneOrder.LinkExpiresOnUtc = _pluginSettings.PaymentLinkLifetimeHours <= 0
            ? null
            : DateTime.UtcNow.AddHours(_pluginSettings.PaymentLinkLifetimeHours);

        await _phoneOrderService.UpdatePhoneOrderAsync(phoneOrder);
    }
}
