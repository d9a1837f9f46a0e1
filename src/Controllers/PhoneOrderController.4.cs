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
        return await Change(customerId, async (customer, storeId) =>
        {
            await cwh.SetUseRewardPointsAsync(customer, storeId, useRewardPoints);

            return Free();
        }, false, false);
    }

    [HttpPost]
    [CheckPermission("MelveVo.PhoneAndManualOrders.CreateOrders")]
    public async Task<IActionResult> PlaceOrder(int customerId, string adminComment, bool markAsPaid, string orderDate)
    {
        var (createdOnUtc, error) = await DetectCreatedOnAsync(orderDate);

        if (!String.IsNullOrEmpty(error))
            return Error(error);

        return await Workflow(customerId, null, async (customer, storeId) =>
        {
            var (orderTotal, errors) = await Payment(customer, storeId);

            if (errors.Any())
                return Error(errors.ToArray());

            var (paymentRequest, messages) = await cwh.PrepareOfflinePaymentRequestAsync(customer, storeId);

            if (messages.Any())
                return Error(messages.ToArray());

            markAsPaid = markAsPaid && u.AllowMarkAsPaid;

            var (phoneOrder, _) = await GetOrderAsync(customer, storeId, adminComment, PhoneOrderPaymentMode.PlaceOrder, markAsPaid, orderTotal);

            var result = await cwh.PlaceOrderAsync(phoneOrder, customer, paymentRequest, false, markAsPaid, createdOnUtc);

            await LogAsync($"Customer: {customerId}; Phone order: {phoneOrder.Id}; Created on: {createdOnUtc}; Success: {result.Success}; Errors: {String.Join("; ", result.Errors)}");

            if (!result.Success)
                return Error(result.Errors.ToArray());

            cwe.SuccessNotification(String.Format(await Message("PlaceOrder.Success.Created"), result.PlacedOrder.CustomOrderNumber), true);

            var pageUrl = await cwf.CanOpenOrderPageAsync() ? Url.Action(nameof(Nop.Web.Areas.Admin.Controllers.OrderController.Edit), typeof(Nop.Web.Areas.Admin.Controllers.OrderController).ControllerName(), new
            {
                id = result.PlacedOrder.Id
            }) : Url.Action(action: null);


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
        return await Workflow(customerId, null, async (customer, storeId) =>
        {
            var (orderTotal, errors) = await Payment(customer, storeId);

            if (errors.Any())
                return Error(errors.ToArray());

            var (phoneOrder, isNew) = await GetOrderAsync(customer, storeId, adminComment, PhoneOrderPaymentMode.PaymentLink, false, orderTotal);

            await Cart(phoneOrder, isNew);

            var paymentUrl = await cwg.GetPaymentUrlAsync(phoneOrder);

            var (queuedEmailId, toEmail) = await t.SendPhoneOrderPaymentLinkAsync(phoneOrder, customer, paymentUrl);

            await LogAsync($"Customer: {customerId}; Phone order: {phoneOrder.Id}; Queued Email Id: {queuedEmailId}; Email: {toEmail}");

            var message = queuedEmailId.HasValue ? String.Format(await Message("SendPaymentLink.Success"), toEmail) : await Message("SendPaymentLink.Success.BrowserUrl");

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
        if (!u.AllowPayByAdmin)
        {
            var message = await Message("Payment.FormConfig.PayByAdmin.Deactivated");

            return Error(message);
        }

        return await Workflow(customerId, null, async (customer, storeId) =>
        {
            var (orderTotal, errors) = await Payment(customer, storeId);

            if (errors.Any())
                return Error(errors.ToArray());

            var messages = await cwh.ValidatePayByAdminAsync(customer, storeId);

            if (messages.Any())
                return Error(messages.ToArray());

            var (phoneOrder, isNew) = await GetOrderAsync(customer, storeId, adminComment, PhoneOrderPaymentMode.PayByAdmin, false, orderTotal);

            await Cart(phoneOrder, isNew);

            await LogAsync($"Customer: {customerId}; Phone order: {phoneOrder.Id}");

            var store = await cwh.GetStoreOfCurrentAddressAsync();

            var framePath = store?.Id == storeId ? Url.RouteUrl(PhoneAndManualOrdersDefaults.PaymentRouteName, new
            {
                token = phoneOrder
                    .PhoneOrderGuid.ToString("D")
            }) : null;

            var url = await cwg.GetPaymentUrlAsync(phoneOrder);

            return Json(new
            {
                success = true,
                paymentUrl = url,
                framePath
            });
        });
    }
}
