// Stand-in for the host (nopCommerce): price formatting by currency. Not the real host.
using System.Globalization;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IPriceFormatter
    {
        Task<string> FormatPriceAsync(decimal price);
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax, bool showTax);
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, string currencyCode, bool showTax, int languageId);
        string FormatTaxRate(decimal taxRate);
    }

    public class PriceFormatter : IPriceFormatter
    {
        private readonly IWorkContext _workContext;
        private readonly IRepository<Currency> _currencyRepository;

        public PriceFormatter(IWorkContext workContext, IRepository<Currency> currencyRepository)
        {
            _workContext = workContext;
            _currencyRepository = currencyRepository;
        }

        public async Task<string> FormatPriceAsync(decimal price)
        {
            // This overload never adds a tax suffix, unlike nopCommerce, which uses the tax
            // display settings to add one.
            return Format(price, true, await _workContext.GetWorkingCurrencyAsync());
        }

        public Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax, bool showTax)
        {
            var text = Format(price, showCurrency, targetCurrency);
            // The suffix is fixed English text and languageId is not used, unlike nopCommerce,
            // which reads it from localized resources.
            if (showTax)
                text += priceIncludesTax ? " incl tax" : " excl tax";
            return Task.FromResult(text);
        }

        public Task<string> FormatPriceAsync(decimal price, bool showCurrency, string currencyCode, bool showTax, int languageId)
        {
            var currency = _currencyRepository.Table.FirstOrDefault(c => c.CurrencyCode == currencyCode)
                ?? new Currency { CurrencyCode = currencyCode };
            return FormatPriceAsync(price, showCurrency, currency, languageId, false, showTax);
        }

        public string FormatTaxRate(decimal taxRate)
        {
            return taxRate.ToString("G29", CultureInfo.InvariantCulture);
        }

        private static string Format(decimal price, bool showCurrency, Currency currency)
        {
            price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
            if (!showCurrency || currency == null)
                return price.ToString("N2", CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(currency.CustomFormatting))
                return price.ToString(currency.CustomFormatting, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(currency.DisplayLocale))
            {
                try { return price.ToString("C", new CultureInfo(currency.DisplayLocale)); }
                catch (CultureNotFoundException) { }
            }
            return $"{price.ToString("N2", CultureInfo.InvariantCulture)} {currency.CurrencyCode}".TrimEnd();
        }
    }
}
