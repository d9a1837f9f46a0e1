/*
 * Extension methods on the generic attribute service that read and write per-customer values under
 * the standard customer attribute keys. Name, phone and company are read with store id 0, while
 * language, currency and tax display type are read for a given store. Language and currency store
 * zero for "no value": saving null writes 0, and reading 0 or less returns null, so null survives
 * a round trip.
 */
using Nop.Core.Domain.Customers;
using Nop.Services.Common;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Services
{
    public static class CustomerAttributeExtensions
    {
        /// <summary>
        /// Does not touch the attribute service. Only customers with VendorId 0 qualify, so any
        /// vendor-linked customer returns false.
        /// </summary>
        public static Task<bool> GetCustomerCanBeAssignedToOrderAsync(this IGenericAttributeService genericAttributeService, Customer customer)
        {
            return Task.FromResult(customer.VendorId == 0);
        }

        public static async Task<string> GetCustomerFirstNameAsync(this IGenericAttributeService genericAttributeService,
       Customer customer)
        {
            // The store id argument is default, which is 0 for an int.
            return await genericAttributeService.GetAttributeAsync<string>(customer,
                NopCustomerDefaults.FirstNameAttribute, default);
        }

        public static async Task<string> GetCustomerLastNameAsync(this IGenericAttributeService genericAttributeService,
            Customer customer)
        {
            return await genericAttributeService.GetAttributeAsync<string>(customer,
                NopCustomerDefaults.LastNameAttribute, default);
        }

        public static async Task<string> GetCustomerPhoneAsync(this IGenericAttributeService genericAttributeService,
      Customer customer)
        {
            return await genericAttributeService.GetAttributeAsync<string>(customer,
                NopCustomerDefaults.PhoneAttribute, default);
        }

        public static async Task<string> GetCustomerCompanyAsync(this IGenericAttributeService genericAttributeService,
            Customer customer)
        {
            return await genericAttributeService.GetAttributeAsync<string>(customer,
                NopCustomerDefaults.CompanyAttribute, default);
        }

        public static async Task<int?> GetCustomerLanguageIdAsync(this IGenericAttributeService genericAttributeService,
          Customer customer, int storeId)
        {
            var langId = await genericAttributeService.GetAttributeAsync<int>(customer,
                NopCustomerDefaults.LanguageIdAttribute, storeId);
            // A stored 3 returns 3, while 0 or a negative id returns null.
            return langId <= 0 ? null : langId;
        }
        public static async Task SaveCustomerLanguageIdAsync(this IGenericAttributeService genericAttributeService,
            Customer customer, int? languageId, int storeId)
        {
            // null is written as 0, which GetCustomerLanguageIdAsync turns back into null.
            await genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.LanguageIdAttribute,
                languageId ?? 0, storeId);
        }
        public static async Task<int?> GetCustomerCurrencyIdAsync(this IGenericAttributeService genericAttributeService,
           Customer customer, int storeId)
        {
            var currencyId = await genericAttributeService.GetAttributeAsync<int>(customer,
                NopCustomerDefaults.CurrencyIdAttribute, storeId);
            // Same mapping as the language id: values of 0 or less become null.
            return currencyId <= 0 ? null : currencyId;
        }

        public static async Task SaveCustomerCurrencyIdAsync(this IGenericAttributeService genericAttributeService,
            Customer customer, int? currencyId, int storeId)
        {
            await genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.CurrencyIdAttribute,
                currencyId ?? 0, storeId);
        }

        public static async Task<int?> GetCustomerTaxDisplayTypeIdAsync(this IGenericAttributeService genericAttributeService,
            Customer customer, int storeId)
        {
            // Read directly as a nullable int, so unlike language and currency no zero-to-null
            // mapping is applied.
            return await genericAttributeService.GetAttributeAsync<int?>(customer,
                NopCustomerDefaults.TaxDisplayTypeIdAttribute, storeId);
        }
    }
}
