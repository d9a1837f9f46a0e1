/*
 * Small private helpers shared by the factory parts: resource lookup, conversion of prices into a
 * chosen currency, the working currency, and the tax display type set by a customer's roles.
 */
using FluentValidation;
using FluentValidation.Results;
using MelveVo.Plugin.Misc.PhoneAndManualOrders;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Web.Framework.Models.Extensions;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        private async Task<string> GetResourceAsync(string resourceName)
        {
            return await _localizationService.GetResourceAsync(resourceName);
        }

        /// <summary>
        /// Returns a numeric price for the model. Unlike FormatPriceAsync, the converted value is
        /// rounded for the target currency. A null currency or the primary currency returns the
        /// price unchanged.
        /// </summary>
        private async Task<decimal> ConvertPriceToCurrencyAsync(decimal price, Currency currency)
        {
            var primaryStoreCurrency = await GetPrimaryStoreCurrencyAsync();
            if (currency == null || currency.Id == primaryStoreCurrency?.Id)
                return price;

            var convertedPrice = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(price, currency);
            return await _priceCalculationService.RoundPriceAsync(convertedPrice, currency);
        }

        private Task<Currency> GetWorkingCurrencyAsync() => _workContext.GetWorkingCurrencyAsync();

        private async Task<TaxDisplayType?> GetCustomerDefaultTaxDisplayTypeAsync(Customer customer)
        {
            // The first role with OverrideTaxDisplayType set wins. Null means no role overrides,
            // and GetCustomerTaxDisplayTypeAsync then falls back to the stored choice or the store
            // setting.
            var role = (await _customerService.GetCustomerRolesAsync(customer)).FirstOrDefault(r => r.OverrideTaxDisplayType);
            return role is null ? null : (TaxDisplayType)role.DefaultTaxDisplayTypeId;
        }
    }
}
