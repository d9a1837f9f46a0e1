/*
 * Turns addresses, tax display preferences, product pictures, currency codes and prices into
 * display values for the phone order models built by the other methods of this factory. The
 * address formatters look up state and country names by id. FormatAddressAsStringAsync also runs
 * each part through Encode and joins the parts with spaces, while FormatAddressAsync joins them
 * with commas. Prices come in the primary store currency and are converted to the target currency
 * before formatting. The primary currency and the working language id are cached in fields after
 * the first call, so later calls on the same instance reuse them.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Tax;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories
{
    /// <summary>
    /// Represents the phone order model factory implementation.
    /// </summary>
    public partial class PhoneOrderModelFactory : IPhoneOrderModelFactory
    {
        /// <summary>
        /// Prepare the address as string, combination several fields (in one row)
        /// </summary>
        /// <param name="address">Address</param>
        /// <returns>String combination of address</returns>
        protected virtual async Task<string> FormatAddressAsStringAsync(Address address)
        {
            // A null address gives an empty string rather than an error, so callers can pass an
            // address lookup result straight in.
            if (address is null)
                return string.Empty;

            var values = new List<string>();

            // The comma goes after the name only, so "Ann Lee" and city "Town" give "Ann Lee,
            // Town". A name that trims to empty adds nothing.
            var fullName = $"{address.FirstName} {address.LastName}".Trim();
            if (!string.IsNullOrEmpty(fullName))
                values.Add($"{Encode(fullName)},");

            // The company appears only when the customer settings enable the company field, even
            // if the address has one stored.
            if (_customerSettings.CompanyEnabled && !string.IsNullOrEmpty(address.Company))
                values.Add(Encode(address.Company));

            if (!string.IsNullOrEmpty(address.Address1))
                values.Add(Encode(address.Address1));

            if (!string.IsNullOrEmpty(address.Address2))
                values.Add(Encode(address.Address2));

            var stateProvince = address.StateProvinceId.HasValue ? await _stateProvinceService.GetStateProvinceByIdAsync(address.StateProvinceId.Value) : null;
            // Blank parts are dropped before joining, so city "Town", no county and state "North"
            // give "Town, North". The postal code is then added after a space, and Trim removes
            // the space when one side is empty.
            var cityLine = string.Join(", ", new[] { address.City, address.County, stateProvince?.Name }.Where(s => !string.IsNullOrWhiteSpace(s)));
            cityLine = $"{cityLine} {address.ZipPostalCode}".Trim();

            if (!string.IsNullOrEmpty(cityLine))
                values.Add(Encode(cityLine));

            var country = address.CountryId.HasValue ? await _countryService.GetCountryByIdAsync(address.CountryId.Value) : null;
            if (country is not null)
                values.Add(Encode(country.Name));

            if (!string.IsNullOrEmpty(address.PhoneNumber))
                values.Add(Encode(address.PhoneNumber));

            if (!string.IsNullOrEmpty(address.Email))
                values.Add(Encode(address.Email));

            // Each part is already encoded, so only the joining spaces are added here.
            return string.Join(" ", values);
        }

        /// <summary>
        /// Formats the customer address.
        /// </summary>
        /// <param name="address">The address.</param>
        protected virtual async Task<string> FormatAddressAsync(Address address)
        {
            // This method does not encode its parts and leaves out Address2, phone and email, so
            // it gives a shorter plain-text line.
            var stateProvince = address.StateProvinceId.HasValue ? await _stateProvinceService.GetStateProvinceByIdAsync(address.StateProvinceId.Value) : null;
            var country = address.CountryId.HasValue ? await _countryService.GetCountryByIdAsync(address.CountryId.Value) : null;

            var values = new[]
            {
                $"{address.FirstName} {address.LastName}".Trim(),
                address.Company,
                address.Address1,
                address.City,
                $"{stateProvince?.Abbreviation ?? stateProvince?.Name} {address.ZipPostalCode}".Trim(),
                country?.Name
            };

            return string.Join(", ", values.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        /// <summary>
        /// Prepares the customer tax display type.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <param name="storeId">The store identifier.</param>
        protected virtual async Task<TaxDisplayType> GetCustomerTaxDisplayTypeAsync(Customer customer, int storeId)
        {
            // The order is: a stored customer choice, then a role override, then the store
            // setting. The stored choice is read only when customers may choose.
            var taxDisplayType = await GetCustomerDefaultTaxDisplayTypeAsync(customer);
            if (!_taxSettings.AllowCustomersToSelectTaxDisplayType)
                return taxDisplayType ?? _taxSettings.TaxDisplayType;

            var selected = await _genericAttributeService.GetCustomerTaxDisplayTypeIdAsync(customer, storeId);
            // The stored id is cast straight to the enum, so it must hold a defined TaxDisplayType
            // value.
            return selected.HasValue ? (TaxDisplayType)selected.Value : taxDisplayType ?? _taxSettings.TaxDisplayType;
        }

        /// <summary>
        /// Prepares the picture thumbnail URL.
        /// </summary>
        /// <param name="product">Product entity</param>
        /// <param name="attributesXml">The attributes XML</param>
        /// <param name="size">Size of the thumb picture</param>
        protected virtual async Task<string> GetProductThumbnailUrlAsync(Product product, string attributesXml, int size)
        {
            // A null URL tells the view to show no picture when pictures are turned off in the
            // plugin settings.
            if (!_phoneOrderSettings.ShowProductPictures)
                return null;

            var picture = await _pictureService.GetProductPictureAsync(product, attributesXml);
            var (url, _) = await _pictureService.GetPictureUrlAsync(picture, size);
            return url;
        }

        /// <summary>
        /// Gets the currency code if need
        /// </summary>
        /// <param name="currency">Currency</param>
        /// <param name="storeId">Store Id</param>
        /// <returns>Currency code</returns>
        protected virtual async Task<string> GetCurrencyCodeAsync(Currency currency, int storeId)
        {
            // The code is returned only when the store offers more than one currency. With a
            // single currency it is null, so prices show no code.
            return currency is not null && (await _phoneOrderProcessingService.GetAvailableCurrenciesAsync(storeId)).Count > 1 ? currency.CurrencyCode : null;
        }

        /// <summary>
        /// Gets the primary store currency
        /// </summary>
        protected virtual async Task<Currency> GetPrimaryStoreCurrencyAsync()
        {
            // The result is kept in _primaryStoreCurrency. If the lookup returns null, ??= tries
            // again on the next call.
            return _primaryStoreCurrency ??= await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        }

        /// <summary>
        /// Format price
        /// </summary>
        /// <param name="price">Price</param>
        /// <param name="currency">Target currency</param>
        /// <returns>Formatted price</returns>
        protected virtual async Task<string> FormatPriceAsync(decimal price, Currency currency)
        {
            var primaryStoreCurrency = await GetPrimaryStoreCurrencyAsync();
            currency ??= primaryStoreCurrency;
            // The language id is read once and reused by every later FormatPriceAsync call on this
            // instance.
            _currentLanguageId ??= (await _workContext.GetWorkingLanguageAsync()).Id;

            // The price is taken to be in the primary store currency. It is converted only when
            // the target differs, and a null target means the primary currency.
            if (currency.Id != primaryStoreCurrency?.Id)
                price = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(price, currency);

            return await _priceFormatter.FormatPriceAsync(price, true, currency, _currentLanguageId.Value, false, false);
        }
    }
}
