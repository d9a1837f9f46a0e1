/*
 * Helpers shared by the phone order actions for saving the order's payment mode, shipping address
 * and checkout attributes, and for computing a validated order total. They act on the given
 * customer and store through the processing service. Changes are persisted through the phone order
 * or customer service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Web.Areas.Admin.Controllers;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Controllers;

public partial class PhoneOrderController : BaseAdminController
{
    #region Utilities

    /// <summary>
    /// Returns the saved phone order and whether its payment mode differs from the one it had
    /// before this call; isChanged is read before the mode is overwritten.
    /// </summary>
    protected virtual async Task<(PhoneOrder PhoneOrder, bool IsChanged)> SavePaymentModeAsync(Customer customer, int storeId,
    PhoneOrderPaymentMode paymentMode, string adminComment, bool markAsPaid, decimal orderTotal)
    {
        await _phoneOrderProcessingService.EnsureCustomerLanguageAsync(customer, storeId);
        // The customer currency is enforced for every mode except PlaceOrder.
        if (paymentMode != PhoneOrderPaymentMode.PlaceOrder)
            await _phoneOrderProcessingService.EnsureCustomerCurrencyAsync(customer, storeId);

        var phoneOrder = await _phoneOrderProcessingService.GetOrCreatePhoneOrderAsync(customer, storeId);

        var isChanged = phoneOrder.PaymentMode != paymentMode;

        phoneOrder.AdminComment = adminComment?.Trim();
        phoneOrder.PaymentMode = paymentMode;
        phoneOrder.MarkAsPaid = markAsPaid;

        phoneOrder.PaymentMethodSystemName = await _phoneOrderProcessingService.GetSelectedPaymentMethodAsync(customer, storeId);
        phoneOrder.OrderTotal = orderTotal;
        phoneOrder.CreatedByCustomerId = (await _workContext.GetCurrentCustomerAsync()).Id;

        // PlaceOrder puts the order back into Draft; other modes keep the current status.
        if (paymentMode == PhoneOrderPaymentMode.PlaceOrder)
        {
            phoneOrder.Status = PhoneOrderStatus.Draft;
        }

        await _phoneOrderService.UpdatePhoneOrderAsync(phoneOrder);

        return (phoneOrder, isChanged);
    }

    protected virtual async Task SaveShippingAddressAsync(Customer customer, int storeId, int addressId, bool force)
    {
        // With force set and the same address already chosen, the customer's shipping address is
        // cleared and saved first. The following call then starts from no address instead of an
        // unchanged one.
        if (force && customer.ShippingAddressId == addressId)
        {
            customer.ShippingAddressId = null;
            await _customerService.UpdateCustomerAsync(customer);
        }

        await _phoneOrderProcessingService.SetShippingAddressAsync(customer, storeId, addressId);
    }

    protected virtual async Task ResetAddressesAsync(Customer customer, int storeId)
    {
        // Falls back to the billing address only when no shipping address is set.
        if (!customer.ShippingAddressId.HasValue && customer.BillingAddressId.HasValue)
            await SaveShippingAddressAsync(customer, storeId, customer.BillingAddressId.Value, false);
    }

    protected virtual async Task SaveCheckoutAttributesAsync(Customer customer, int storeId)
    {
        // Checkout attributes are saved only when the posted form carries their key, so requests
        // without it leave stored values untouched.
        if (Request.HasFormContentType && Request.Form.ContainsKey(PhoneAndManualOrdersDefaults.CheckoutAttributesFormKey))
            await _phoneOrderProcessingService.SaveCheckoutAttributesAsync(customer, storeId, Request.Form);
    }

    protected virtual async Task<string> GetResourceStringAsync(string resourceName)
    {
        return await _localizationService.GetResourceAsync(resourceName);
    }

    protected virtual async Task<(decimal, IList<string>)> GetOrderTotalAsync(Customer customer, int storeId)
    {
        // Validation warnings short-circuit with a zero total. A null total gives a single error;
        // otherwise the returned list is the empty warnings list.
        var warnings = await _phoneOrderProcessingService.ValidateOrderAsync(customer, storeId, true);
        if (warnings.Any())
            return (decimal.Zero, warnings);

        var orderTotal = await _phoneOrderModelFactory.GetOrderTotalAsync(customer, storeId);

        if (orderTotal == null)
        {
            var errors = new List<string> { await GetResourceStringAsync("PhoneOrder.Warning.UnknownCalculateTOrderTotalOrPaymentMethodOrShippingAddress") };
            return (decimal.Zero, errors);
        }

        return (orderTotal.Value, warnings);
    }

    #endregion
}
