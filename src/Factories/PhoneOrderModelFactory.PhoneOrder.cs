/*
 * Maps a stored phone order to its list and detail model. It looks up the customer, the creator,
 * the placed order and the payment plugin, then localizes the status and payment mode names. It
 * converts dates to the user's time zone and sets the payment link only while the order awaits
 * payment.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        public async ValueTask<PhoneOrderModel> PreparePhoneOrderModelAsync(PhoneOrder phoneOrder)
        {
            var customer = await _customerService.GetCustomerByIdAsync(phoneOrder.CustomerId);
            var createdBy = await _customerService.GetCustomerByIdAsync(phoneOrder.CreatedByCustomerId);

            var order = phoneOrder.OrderId.HasValue ? await _orderService.GetOrderByIdAsync(phoneOrder.OrderId.Value) : null;
            // The plugin is loaded with no customer and store id 0, so it is found regardless of
            // which customer or store the order belongs to.
            IPaymentMethod? paymentMethod = string.IsNullOrEmpty(phoneOrder.PaymentMethodSystemName) ? null :
                await _paymentPluginManager.LoadPluginBySystemNameAsync(phoneOrder.PaymentMethodSystemName, null, 0);

            // Only drafts and orders awaiting payment count as open.
            var isOpen = phoneOrder.Status is PhoneOrderStatus.Draft
                or PhoneOrderStatus.AwaitingPayment;

            // Three forms: a missing customer shows the id, a registered customer shows name and
            // email, and a guest shows the name with the localized guest label.
            var customerInfo = customer is null
                ? $"Unregistered Customer #{phoneOrder.CustomerId}"
                : (await _customerService.IsRegisteredAsync(customer)
                    ? $"{await _customerService.GetCustomerFullNameAsync(customer)} ({customer.Email})".Trim()
                    : $"{await _customerService.GetCustomerFullNameAsync(customer)} ({await GetResourceAsync("Plugins.Misc.PhoneAndManualOrders.Fields.Guest")})".Trim());

            var model = new PhoneOrderModel
            {
                Id = phoneOrder.Id,
                CustomerId = phoneOrder.CustomerId,
                StoreId = phoneOrder.StoreId,
                CustomerInfo = customerInfo,
                CreatedBy = createdBy?.Email,
                Status = await GetResourceAsync($"Plugins.Misc.PhoneAndManualOrders.PhoneOrderStatus.{phoneOrder.Status}"),
                StatusId = phoneOrder.StatusId,
                PaymentMode = await GetResourceAsync($"Plugins.Misc.PhoneAndManualOrders.PhoneOrderPaymentMode.{phoneOrder.PaymentMode}"),
                PaymentMethod = paymentMethod?.PluginDescriptor.FriendlyName ?? phoneOrder.PaymentMethodSystemName,
                OrderTotal = phoneOrder.OrderTotal > 0 ? await FormatPriceAsync(phoneOrder.OrderTotal, await GetWorkingCurrencyAsync()) : null,
                OrderId = order?.Id ?? 0,
                CustomOrderNumber = order?.CustomOrderNumber,
                IsOpen = isOpen,
                PaymentUrl = phoneOrder.Status == PhoneOrderStatus.AwaitingPayment ? await GetPaymentUrlAsync(phoneOrder) : null,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(phoneOrder.CreatedOnUtc, DateTimeKind.Utc),
                LinkSentOn = phoneOrder.LinkSentOnUtc is null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(phoneOrder.LinkSentOnUtc.Value, DateTimeKind.Utc),
                LinkExpiresOn = phoneOrder.LinkExpiresOnUtc is null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(phoneOrder.LinkExpiresOnUtc.Value, DateTimeKind.Utc)
            };

            return model;
        }
    }
}
