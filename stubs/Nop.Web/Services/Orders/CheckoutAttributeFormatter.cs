// Stand-in for the host (nopCommerce): checkout attribute description ("Name: Value" lines). Not the real host.
using System.Net;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Tax;

namespace Nop.Services.Orders
{
    public interface ICheckoutAttributeFormatter
    {
        Task<string> FormatAttributesAsync(string attributesXml, Customer customer, string separator = "<br />", bool htmlEncode = true,
            bool renderPrices = true, bool allowHyperlinks = true);
    }

    public class CheckoutAttributeFormatter : ICheckoutAttributeFormatter
    {
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly ITaxService _taxService;
        private readonly ICurrencyService _currencyService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IWorkContext _workContext;

        public CheckoutAttributeFormatter(ICheckoutAttributeParser checkoutAttributeParser, ITaxService taxService,
            ICurrencyService currencyService, IPriceFormatter priceFormatter, IWorkContext workContext)
        {
            _checkoutAttributeParser = checkoutAttributeParser;
            _taxService = taxService;
            _currencyService = currencyService;
            _priceFormatter = priceFormatter;
            _workContext = workContext;
        }

        public async Task<string> FormatAttributesAsync(string attributesXml, Customer customer, string separator = "<br />", bool htmlEncode = true,
            bool renderPrices = true, bool allowHyperlinks = true)
        {
            var lines = new List<string>();
            // allowHyperlinks is ignored, so a file-upload value comes out as plain text.
            // nopCommerce renders it as a download link when hyperlinks are allowed.
            foreach (var attribute in await _checkoutAttributeParser.ParseCheckoutAttributesAsync(attributesXml))
                if (!attribute.ShouldHaveValues())
                    lines.AddRange(_checkoutAttributeParser.ParseValues(attributesXml, attribute.Id).Select(text => $"{attribute.Name}: {text}"));

            await foreach (var (attribute, values) in _checkoutAttributeParser.ParseCheckoutAttributeValues(attributesXml))
            {
                await foreach (var value in values)
                {
                    var line = $"{attribute.Name}: {value.Name}";
                    if (renderPrices)
                    {
                        var (price, _) = await _taxService.GetCheckoutAttributePriceAsync(attribute, value, customer);
                        if (price > 0)
                            line += $" [+{await _priceFormatter.FormatPriceAsync(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(price, await _workContext.GetWorkingCurrencyAsync()))}]";
                    }
                    lines.Add(line);
                }
            }
            return string.Join(separator, lines.Select(l => htmlEncode ? WebUtility.HtmlEncode(l) : l));
        }
    }
}
