/*
 * Chooses how to round a unit price from the customer's stored order currency, and keeps per-store
 * customer settings as generic attributes. The currency and language setters only forward to the
 * generic attribute service. The payment request is kept as one JSON string under a single plugin
 * attribute key.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    public partial class PhoneOrderProcessingService : IPhoneOrderProcessingService
    {
        public async Task<decimal> RoundUnitPriceAsync(Customer customer, int storeId, decimal unitPrice)
        {
            // A null currency fails the pattern match and takes the shop rounding branch, the same
            // as the primary currency.
            if ((await GetOrderCurrencyAsync(customer, storeId)) is Currency currency && currency.Id != _currencySettings.PrimaryStoreCurrencyId)
            {
                // Math.Round defaults to banker's rounding here, so 1.23455 becomes 1.2346 and
                // 1.23445 becomes 1.2344.
                return Math.Round(unitPrice, 4);
            }
            else 
            {
                return await _priceCalculationService.RoundPriceAsync(unitPrice, null);
            }
        }

        public async Task SaveCustomerCurrencyIdAsync(Customer customer, int? currencyId, int storeId)
        {
            await _genericAttributeService.SaveCustomerCurrencyIdAsync(customer, currencyId, storeId);
        }

        public async Task SaveCustomerLanguageIdAsync(Customer customer, int? languageId, int storeId)
        {
            await _genericAttributeService.SaveCustomerLanguageIdAsync(customer, languageId, storeId);
        }

        public async Task SaveProcessPaymentRequestAttributeAsync(Customer customer, ProcessPaymentRequest processPaymentRequest, int storeId)
        {
            await _genericAttributeService.SaveAttributeAsync(customer,
                PhoneAndManualOrdersDefaults.ProcessPaymentRequestAttribute,
                processPaymentRequest == null
                    ? default(string)
                    : JsonConvert.SerializeObject(processPaymentRequest),
                storeId);
        }
    }
}
