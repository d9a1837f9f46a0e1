using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Messages;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    /// <summary>
    /// Represents a service implementation to manage phone order
    /// </summary>
    public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
    {
        /// <summary>
        /// Reset phone order
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task ResetPhoneOrderAsync(Customer customer, int storeId)
        {
            //return the phone order awaiting payment to the draft state
            var phoneOrder = await _phoneOrderService.GetOpenPhoneOrderAsync(customer.Id, storeId);
            if (phoneOrder!=null && phoneOrder.Status == PhoneOrderStatus.AwaitingPayment)
            {
                phoneOrder.Status = PhoneOrderStatus.Draft;
                await _phoneOrderService.UpdatePhoneOrderAsync(phoneOrder);
            }
        }

        /// <summary>
        /// Formats an amount in the primary store currency as a price in the customer's order currency
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="primaryAmount">Amount to format</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<string> FormatInOrderCurrencyAsync(Customer customer, int storeId, decimal primaryAmount)
        {
            var orderCurrency = await GetOrderCurrencyAsync(customer, storeId);
            if (orderCurrency == null)
                return FormatPrimaryAmount(primaryAmount);

            var amount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(primaryAmount, orderCurrency);
            return await _priceFormatter.FormatPriceAsync(amount, true, orderCurrency, (await _workContext.GetWorkingLanguageAsync()).Id, false, false);
        }

        /// <summary>
        /// Edits shopping cart item
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="shoppingCartItemId">Shopping cart item identifier</param>
        /// <param name="quantity">New value of the cart item quantity</param>
        /// <param name="unitPrice">New price value</param>
        /// <param name="resetUnitPrice">Whether unit price needs to be reset</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<IList<string>> UpdateCartItemAsync(Customer customer, int storeId, int shoppingCartItemId, int quantity, decimal? unitPrice, bool resetUnitPrice)
        {
            return await RunAsCustomerKeepingPaymentMethodAsync<IList<string>>(customer, storeId, async () =>
            {
                //ensure the cart item exists
                var cart = await GetCartAsync(customer, storeId);
                var sci = cart.FirstOrDefault(sci => sci.Id == shoppingCartItemId);
                if (sci == null)
                    return new List<string>();

                await ResetPhoneOrderAsync(customer, storeId);

                //remove the cart item when the quantity is not positive
                if (quantity <= 0)
                {
                    await _shoppingCartService.DeleteShoppingCartItemAsync(sci, true, true);
                    await _phoneOrderService.RemovePriceOverrideAsync(shoppingCartItemId);
                    return new List<string>();
                }

                //we have to determine these variables because they'll be lost while updating the cart item
                var itemPriceOverridden = await _phoneOrderService.GetPriceOverrideAsync(sci) != null;

                var warnings = await _shoppingCartService.UpdateShoppingCartItemAsync(customer, shoppingCartItemId,
                    sci.AttributesXml, sci.CustomerEnteredPrice, sci.RentalStartDateUtc, sci.RentalEndDateUtc, quantity);

                //thus, update the original shopping cart item from the updated one
                cart = await GetCartAsync(customer, storeId);
                sci = cart.FirstOrDefault(sci => sci.Id == shoppingCartItemId)
                    ?? sci;

                //remove unit price override if neccessary
                if (resetUnitPrice)
                    await _phoneOrderService.RemovePriceOverrideAsync(shoppingCartItemId);
                else
                {
                    //save unit price override if neccessary
                    if (unitPrice.HasValue && _settings.AllowPriceOverride)
                        await _phoneOrderService.SetPriceOverrideAsync(sci, unitPrice.Value);
                    else if (itemPriceOverridden)
                        await _phoneOrderService.SyncPriceOverrideAsync(sci);
                }

                await _customerService.ResetCheckoutDataAsync(customer, storeId, false, false, true, true, true);

                return warnings;
            });
        }

        /// <summary>
        /// Get informative customer string for the order comment
        /// </summary>
        /// <param name="phoneOrder">Phone order</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The string containing the display name of the customer and customer identifier
        /// </returns>
        public async Task<string> GetCustomerInformativeStringAsync(PhoneOrder phoneOrder)
        {
            return (await _customerService.GetCustomerByIdAsync(phoneOrder.CreatedByCustomerId)) is Customer customer
                ? $"{await _customerService.GetCustomerFullNameAsync(customer)} ({customer.Email}) [{customer.Id}]".Trim()
                : $"Undefined [{phoneOrder.CreatedByCustomerId}]";
        }
    }
}
