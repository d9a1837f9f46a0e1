// Stand-in for the host (nopCommerce): product attribute description ("Name: Value" lines). Not the real host.
using System.Net;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Directory;

namespace Nop.Services.Catalog
{
    public interface IProductAttributeFormatter
    {
        Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, string separator = "<br />",
            bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true, bool renderGiftCardAttributes = true,
            bool allowHyperlinks = true);
    }

    public class ProductAttributeFormatter : IProductAttributeFormatter
    {
        private readonly IProductAttributeParser _productAttributeParser;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly ICurrencyService _currencyService;
        private readonly IWorkContext _workContext;

        public ProductAttributeFormatter(IProductAttributeParser productAttributeParser, IProductAttributeService productAttributeService,
            IPriceCalculationService priceCalculationService, IPriceFormatter priceFormatter, ICurrencyService currencyService, IWorkContext workContext)
        {
            _currencyService = currencyService;
            _workContext = workContext;
            _productAttributeParser = productAttributeParser;
            _productAttributeService = productAttributeService;
            _priceCalculationService = priceCalculationService;
            _priceFormatter = priceFormatter;
        }

        public async Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, string separator = "<br />",
            bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true, bool renderGiftCardAttributes = true,
            bool allowHyperlinks = true)
        {
            var lines = new List<string>();
            // Returning here also drops gift card lines: this stub never renders gift card
            // attributes or file download links, so renderGiftCardAttributes and allowHyperlinks
            // are ignored, unlike nopCommerce.
            if (!renderProductAttributes)
                return string.Empty;
            foreach (var mapping in await _productAttributeParser.ParseProductAttributeMappingsAsync(attributesXml))
            {
                var name = (await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId))?.Name ?? mapping.TextPrompt;
                if (!mapping.ShouldHaveValues())
                {
                    foreach (var text in _productAttributeParser.ParseValues(attributesXml, mapping.Id))
                        lines.Add(Encode($"{name}: {text}", htmlEncode));
                    continue;
                }
                foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml, mapping.Id))
                {
                    var line = $"{name}: {value.Name}";
                    if (renderPrices)
                    {
                        // The adjustment is shown without tax, unlike nopCommerce, which runs it
                        // through the tax service first; for example, -2.5 renders as "[-" plus
                        // the formatted 2.50 and "]".
                        var adjustment = await _priceCalculationService.GetProductAttributeValuePriceAdjustmentAsync(product, value, customer);
                        if (adjustment != decimal.Zero)
                            line += $" [{(adjustment > 0 ? "+" : "-")}{await _priceFormatter.FormatPriceAsync(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(Math.Abs(adjustment), await _workContext.GetWorkingCurrencyAsync()))}]";
                    }
                    lines.Add(Encode(line, htmlEncode));
                }
            }
            return string.Join(separator, lines);
        }

        private static string Encode(string text, bool htmlEncode) => htmlEncode ? WebUtility.HtmlEncode(text) : text;
    }
}
