/*
 * Final actions that turn the open phone order into a placed order, a payment link or an
 * admin-driven payment, plus the reward points toggle. Each finishing action runs through Finish.
 * It computes the order total first and stops on any error, then records the chosen payment mode
 * with SavePaymentModeAsync before acting. Payment link and pay-by-admin both move the phone order
 * to awaiting payment through MarkPaymentLinkSentAsync, so switching modes issues a new Guid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

public partial class PhoneOrderController : BaseAdminController
{
    // AJAX

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> UseRewardPoints(int customerId, bool useRewardPoints)
    {
        return await EditAsync(customerId, async (customer, storeId) =>
        {
            await _phoneOrderProcessingService.SetUseRewardPointsAsync(customer, storeId, useRewardPoints);

            return NoMessages();
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> PlaceOrder(int customerId, string adminComment, bool markAsPaid, string orderDate)
    {
        // The order date is parsed before Finish, so a bad date is refused without entering the
        // exclusive section.
        var (createdOnUtc, error) = await GetOrderDateAsync(orderDate);

        if (!String.IsNullOrEmpty(error))
            return ErrorJson(error);

        return await Finish(customerId, null, async (customer, storeId) =>
        {
            var (orderTotal, errors) = await GetOrderTotalAsync(customer, storeId);

            if (errors.Any())
                return ErrorJson(errors.ToArray());

            // The offline payment request is prepared before the payment mode is saved; any
            // message stops the order there.
            var (paymentRequest, messages) = await _phoneOrderProcessingService.PrepareOfflinePaymentRequestAsync(customer, storeId);

            if (messages.Any())
                return ErrorJson(messages.ToArray());

            // Marking as paid needs both the request and the setting: a request of true with
            // AllowMarkAsPaid off becomes false.
            markAsPaid = markAsPaid && _pluginSettings.AllowMarkAsPaid;

            var (phoneOrder, _) = await SavePaymentModeAsync(customer, storeId, PhoneOrderPaymentMode.PlaceOrder, adminComment, markAsPaid, orderTotal);

            var result = await _phoneOrderProcessingService.PlaceOrderAsync(phoneOrder, customer, paymentRequest, false, markAsPaid, createdOnUtc);

            await LogDebugInfoAsync($"Customer: {customerId}; Phone order: {phoneOrder.Id}; Created on: {createdOnUtc}; Success: {result.Success}; Errors: {String.Join("; ", result.Errors)}");

            // On failure the service's errors are returned and no notification is added.
            if (!result.Success)
                return ErrorJson(result.Errors.ToArray());

            // The success notice carries the custom order number of the placed order.
            _notificationService.SuccessNotification(String.Format(await GetLocalizedAsync("PlaceOrder.Success.Created"), result.PlacedOrder.CustomOrderNumber), true);

            // With permission to open orders, the client is sent to the admin order edit page;
            // otherwise it goes back to this controller's Create action.
            var pageUrl = await _permissionService.CanOpenOrderPageAsync() ? Url.Action(nameof(Nop.Web.Areas.Admin.Controllers.OrderController.Edit), typeof(Nop.Web.Areas.Admin.Controllers.OrderController).ControllerName(), new
            {
                id = result.PlacedOrder.Id
            }) : Url.Action("Create");


            return Json(new
            {
                success = true,
                redirectUrl = pageUrl
            });
        });
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> SendPaymentLink(int customerId, string adminComment)
    {
        return await Finish(customerId, null, async (customer, storeId) =>
        {
            var (orderTotal, errors) = await GetOrderTotalAsync(customer, storeId);

            if (errors.Any())
                return ErrorJson(errors.ToArray());

            // paymentModeChanged from SavePaymentModeAsync tells MarkPaymentLinkSentAsync to issue
            // a new Guid when the mode switched to payment link.
            var (phoneOrder, paymentModeChanged) = await SavePaymentModeAsync(customer, storeId, PhoneOrderPaymentMode.PaymentLink, adminComment, false, orderTotal);

            await MarkPaymentLinkSentAsync(phoneOrder, paymentModeChanged);

            // The URL is built after MarkPaymentLinkSentAsync has saved the order.
            var paymentUrl = await _phoneOrderModelFactory.GetPaymentUrlAsync(phoneOrder);

            var (queuedEmailId, toEmail) = await _workflowMessageService.SendPhoneOrderPaymentLinkAsync(phoneOrder, customer, paymentUrl);

            await LogDebugInfoAsync($"Customer: {customerId}; Phone order: {phoneOrder.Id}; Queued Email Id: {queuedEmailId}; Email: {toEmail}");

            // Without a queued email id, the BrowserUrl text is used instead of the one naming the
            // address; paymentUrl is returned either way.
            var message = queuedEmailId.HasValue ? String.Format(await GetLocalizedAsync("SendPaymentLink.Success"), toEmail) : await GetLocalizedAsync("SendPaymentLink.Success.BrowserUrl");

            return Json(new
            {
                success = true,
                emailSent = queuedEmailId.HasValue,
                message,
                paymentUrl
            });
        });
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> PayByAdmin(int customerId, string adminComment)
    {
        // The setting is checked before Finish, so a disabled feature never enters the exclusive
        // section.
        if (!_pluginSettings.AllowPayByAdmin)
        {
            var message = await GetLocalizedAsync("Payment.FormConfig.PayByAdmin.Deactivated");

            return ErrorJson(message);
        }

        return await Finish(customerId, null, async (customer, storeId) =>
        {
            var (orderTotal, errors) = await GetOrderTotalAsync(customer, storeId);

            if (errors.Any())
                return ErrorJson(errors.ToArray());

            // Pay-by-admin has its own validation step in place of the offline payment request
            // that PlaceOrder prepares.
            var messages = await _phoneOrderProcessingService.ValidatePayByAdminAsync(customer, storeId);

            if (messages.Any())
                return ErrorJson(messages.ToArray());

            var (phoneOrder, paymentModeChanged) = await SavePaymentModeAsync(customer, storeId, PhoneOrderPaymentMode.PayByAdmin, adminComment, false, orderTotal);

            // Like a payment link, pay-by-admin leaves the phone order awaiting payment with a
            // link expiry.
            await MarkPaymentLinkSentAsync(phoneOrder, paymentModeChanged);

            await LogDebugInfoAsync($"Customer: {customerId}; Phone order: {phoneOrder.Id}");

            var store = await _phoneOrderProcessingService.GetStoreOfCurrentAddressAsync();

            // framePath is set only when the store found for the current address is the store this
            // request runs in. The token is the Guid in the hyphenated D format, which is 36
            // characters long.
            var framePath = store?.Id == storeId ? Url.RouteUrl(PhoneAndManualOrdersDefaults.PaymentRouteName, new
            {
                token = phoneOrder
                    .PhoneOrderGuid.ToString("D")
            }) : null;

            var url = await _phoneOrderModelFactory.GetPaymentUrlAsync(phoneOrder);

            return Json(new
            {
                success = true,
                paymentUrl = url,
                framePath
            });
        });
    }
}
