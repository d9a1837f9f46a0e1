// Stand-in for the host (nopCommerce): product attribute XML parsing and the attribute form reader. Not the real host.
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductAttributeParser
    {
        Task<IList<ProductAttributeMapping>> ParseProductAttributeMappingsAsync(string attributesXml);
        Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
        IList<string> ParseValues(string attributesXml, int productAttributeMappingId);
        string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value);
        Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml);
        Task<string> ParseProductAttributesAsync(Product product, IFormCollection form, List<string> errors);
        void ParseRentalDates(Product product, IFormCollection form, out DateTime? startDate, out DateTime? endDate);
    }

    public class ProductAttributeParser : IProductAttributeParser
    {
        private const string Element = "ProductAttribute";
        private readonly IRepository<ProductAttributeMapping> _mappingRepository;
        private readonly IRepository<ProductAttributeValue> _valueRepository;
        private readonly IProductAttributeService _productAttributeService;

        public ProductAttributeParser(IRepository<ProductAttributeMapping> mappingRepository,
            IRepository<ProductAttributeValue> valueRepository, IProductAttributeService productAttributeService)
        {
            _mappingRepository = mappingRepository;
            _valueRepository = valueRepository;
            _productAttributeService = productAttributeService;
        }

        public Task<IList<ProductAttributeMapping>> ParseProductAttributeMappingsAsync(string attributesXml)
        {
            var ids = AttributesXml.Parse(attributesXml, Element).Keys.ToList();
            IList<ProductAttributeMapping> list = ids.Any()
                ? _mappingRepository.Table.Where(m => ids.Contains(m.Id)).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList()
                : new List<ProductAttributeMapping>();
            return Task.FromResult(list);
        }

        public async Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0)
        {
            var result = new List<ProductAttributeValue>();
            foreach (var mapping in await ParseProductAttributeMappingsAsync(attributesXml))
            {
                if ((productAttributeMappingId > 0 && mapping.Id != productAttributeMappingId) || !mapping.ShouldHaveValues())
                    continue;
                foreach (var value in ParseValues(attributesXml, mapping.Id))
                    if (int.TryParse(value, out var valueId) && await _valueRepository.GetByIdAsync(valueId) is { } pav
                        && pav.ProductAttributeMappingId == mapping.Id)
                        result.Add(pav);
            }
            return result;
        }

        public IList<string> ParseValues(string attributesXml, int productAttributeMappingId)
        {
            return AttributesXml.Parse(attributesXml, Element).TryGetValue(productAttributeMappingId, out var values)
                ? values : new List<string>();
        }

        public string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value)
        {
            return AttributesXml.Add(attributesXml, Element, productAttributeMapping.Id, value);
        }

        public async Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml)
        {
            if (product == null || string.IsNullOrEmpty(attributesXml))
                return null;
            // Every attribute counts toward the match, unlike nopCommerce, which by default
            // ignores attributes that are not used in combinations.
            return (await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id))
                .FirstOrDefault(c => AttributesXml.AreEqual(c.AttributesXml, attributesXml, Element));
        }

        public async Task<string> ParseProductAttributesAsync(Product product, IFormCollection form, List<string> errors)
        {
            var attributesXml = string.Empty;
            // Required attributes, attribute conditions and entered quantities are not checked
            // here, so errors only ever gets invalid dates, unlike nopCommerce, which reports
            // missing required attributes and skips attributes whose conditions are not met.
            foreach (var mapping in await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id))
            {
                var controlId = $"product_attribute_{mapping.Id}";
                switch (mapping.AttributeControlType)
                {
                    case AttributeControlType.DropdownList:
                    case AttributeControlType.RadioList:
                    case AttributeControlType.ColorSquares:
                    case AttributeControlType.ImageSquares:
                    case AttributeControlType.Checkboxes:
                        foreach (var item in form[controlId].SelectMany(v => (v ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)))
                            if (int.TryParse(item, out var valueId) && valueId > 0)
                                attributesXml = AddProductAttribute(attributesXml, mapping, valueId.ToString());
                        break;
                    case AttributeControlType.ReadonlyCheckboxes:
                        foreach (var value in (await _productAttributeService.GetProductAttributeValuesAsync(mapping.Id)).Where(v => v.IsPreSelected))
                            attributesXml = AddProductAttribute(attributesXml, mapping, value.Id.ToString());
                        break;
                    case AttributeControlType.TextBox:
                    case AttributeControlType.MultilineTextbox:
                        var text = form[controlId].ToString().Trim();
                        if (!string.IsNullOrEmpty(text))
                            attributesXml = AddProductAttribute(attributesXml, mapping, text);
                        break;
                    case AttributeControlType.Datepicker:
                        if (int.TryParse(form[controlId + "_year"], out var y) && int.TryParse(form[controlId + "_month"], out var m)
                            && int.TryParse(form[controlId + "_day"], out var d))
                        {
                            try { attributesXml = AddProductAttribute(attributesXml, mapping, new DateTime(y, m, d).ToString("D")); }
                            catch (ArgumentOutOfRangeException) { errors.Add($"{mapping.TextPrompt}: the date is not valid."); }
                        }
                        break;
                    case AttributeControlType.FileUpload:
                        // Only the Guid format is checked and no download record is looked up,
                        // unlike nopCommerce, which adds the value only if a download with that
                        // Guid exists.
                        if (Guid.TryParse(form[controlId], out var guid) && guid != Guid.Empty)
                            attributesXml = AddProductAttribute(attributesXml, mapping, guid.ToString());
                        break;
                }
            }
            return attributesXml;
        }

        public void ParseRentalDates(Product product, IFormCollection form, out DateTime? startDate, out DateTime? endDate)
        {
            startDate = endDate = null;
            if (!product.IsRental)
                return;
            if (DateTime.TryParse(form[$"rental_start_date_{product.Id}"], CultureInfo.CurrentCulture, DateTimeStyles.None, out var start))
                startDate = start.Date;
            if (DateTime.TryParse(form[$"rental_end_date_{product.Id}"], CultureInfo.CurrentCulture, DateTimeStyles.None, out var end))
                endDate = end.Date;
        }
    }

    public static class ProductAttributeMappingExtensions
    {
        public static bool ShouldHaveValues(this ProductAttributeMapping mapping)
        {
            // A null mapping gives true here, because null matches none of these types, unlike
            // nopCommerce, which returns false for null.
            return mapping?.AttributeControlType is not (AttributeControlType.TextBox or AttributeControlType.MultilineTextbox
                or AttributeControlType.Datepicker or AttributeControlType.FileUpload);
        }
    }
}
