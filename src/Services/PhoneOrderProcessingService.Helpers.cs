/*
 * Private and protected helpers for the phone order service. They resolve language and currency
 * ids from customer attributes and store data, read a saved payment request back from a JSON
 * attribute, and split a shipping total into a base rate plus additional charges with a hint when
 * they do not add up. RunAsCustomerKeepingPaymentMethodAsync wraps cart-changing actions: it makes
 * sure a phone order exists, runs the action as the customer, and then writes the earlier payment
 * selection back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
    {
        private async Task<int?> GetCustomerCurrencyIdAsync(Customer customer, int storeId)
        {
            return await _genericAttributeService.GetCustomerCurrencyIdAsync(customer, storeId);
        }

        private async Task<int?> GetCustomerLanguageIdAsync(Customer customer, int storeId)
        {
            return await _genericAttributeService.GetCustomerLanguageIdAsync(customer, storeId);
        }

        /// <summary>
        /// Prefers the store's default language when it is among the store's languages, otherwise
        /// the first one listed. It returns null when the store has no languages.
        /// </summary>
        private async Task<int?> GetLanguageIdAsync(int storeId)
        {
            var store = await _storeService.GetStoreByIdAsync(storeId);
            var languages = await _languageService.GetAllLanguagesAsync(storeId: storeId);

            return (languages.FirstOrDefault(l => l.Id == store.DefaultLanguageId)
                   ?? languages.FirstOrDefault())?.Id;
        }

        /// <summary>
        /// The admin's working language is used only when it is available for the store. Otherwise
        /// the store language from GetLanguageIdAsync is used.
        /// </summary>
        private async Task<int?> GetAdminLanguageIdAsync(int storeId)
        {
            var adminLanguage = await _workContext.GetWorkingLanguageAsync();

            if (adminLanguage != null &&
                (await GetAvailableLanguagesAsync(storeId)).Any(p => p.Id == adminLanguage.Id))
                return adminLanguage.Id;

            return await GetLanguageIdAsync(storeId);
        }

        private async Task<ProcessPaymentRequest> GetPaymentRequestFromAttributesAsync(Customer customer, int storeId)
        {
            var processPaymentRequestJson = await _genericAttributeService.GetAttributeAsync<string>(customer, PhoneAndManualOrdersDefaults.ProcessPaymentRequestAttribute, storeId);

            // No saved request, or JSON that fails to deserialize, both yield null, so callers
            // must handle null rather than an exception.
            if (string.IsNullOrEmpty(processPaymentRequestJson))
                return null;

            try
            {
                return JsonConvert.DeserializeObject<ProcessPaymentRequest>(processPaymentRequestJson);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the base shipping rate that, after AdjustShippingRateAsync adds its charges,
        /// should give the requested total. The hint is null when the adjusted result is within one
        /// cent of the requested total.
        /// </summary>
        private async Task<(decimal, string)> AdjustShippingAsync(IList<ShoppingCartItem> cart, bool isPickupInStore,
                                                                    decimal shippingTotal, Customer customer, int storeId)
        {
            if (shippingTotal < decimal.Zero)
                shippingTotal = decimal.Zero;

            // Adjusting a zero base isolates the additional charge that AdjustShippingRateAsync
            // adds on its own.
            var additionalShippingCharge = (await _orderTotalCalculationService.AdjustShippingRateAsync(decimal.Zero, cart, isPickupInStore)).Item1;

            // Worked example: a total of 15 with an additional charge of 5 gives a base of 10. A
            // total below the charge is clamped to a base of 0.
            var baseShippingRate = Math.Max(shippingTotal - additionalShippingCharge, decimal.Zero);

            var (adjustedShippingTotal, _) = await _orderTotalCalculationService.AdjustShippingRateAsync(baseShippingRate, cart, isPickupInStore);

            // If re-adjusting the base of 10 returns 15, no hint is produced. If it returns 15.50,
            // the hint shows 15.50 in the order currency, while the base of 10 is still returned.
            if (Math.Abs(adjustedShippingTotal - shippingTotal) > 0.01M)
            {
                var template = await GetLocaleResourceAsync("melvevo.plugin.misc.manualcreateorder.cost.shipping.hint");
                var formattedValue = await FormatInOrderCurrencyAsync(customer, storeId, adjustedShippingTotal);
                var description = string.Format(template, formattedValue);

                return (baseShippingRate, description);
            }

            return (baseShippingRate, null);
        }

        public async Task<Currency> GetPrimaryStoreCurrencyAsync()
        {
            return await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        }

        /// <summary>
        /// The selected payment method is read before the action and written back afterwards, so
        /// actions that reset checkout data, such as UpdateCartItemAsync, keep the operator's
        /// choice. An empty selection is not written back, and if the action throws, nothing is
        /// restored.
        /// </summary>
        protected async Task<T> RunAsCustomerKeepingPaymentMethodAsync<T>(Customer customer, int storeId, Func<Task<T>> action)
        {
            var paymentMethodSystemName = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, storeId);

            // Makes sure a phone order exists before the action runs as the customer.
            await GetOrCreatePhoneOrderAsync(customer, storeId);
            var result = await _customerContextSwitcher.RunAsAsync(customer, action);

            if (!string.IsNullOrEmpty(paymentMethodSystemName))
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, paymentMethodSystemName, storeId);

            return result;
        }
    }
}
