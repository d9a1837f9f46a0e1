// Stand-in for the host (nopCommerce): checkout attribute XML parsing and conditions. Not the real host.
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;

namespace Nop.Services.Orders
{
    public interface ICheckoutAttributeParser
    {
        Task<IList<CheckoutAttribute>> ParseCheckoutAttributesAsync(string attributesXml);
        IAsyncEnumerable<(CheckoutAttribute attribute, IAsyncEnumerable<CheckoutAttributeValue> values)> ParseCheckoutAttributeValues(string attributesXml);
        IList<string> ParseValues(string attributesXml, int checkoutAttributeId);
        string AddCheckoutAttribute(string attributesXml, CheckoutAttribute ca, string value);
        string RemoveCheckoutAttribute(string attributesXml, CheckoutAttribute attribute);
        Task<bool?> IsConditionMetAsync(CheckoutAttribute attribute, string selectedAttributesXml);
    }

    public class CheckoutAttributeParser : ICheckoutAttributeParser
    {
        private const string Element = "CheckoutAttribute";
        private readonly ICheckoutAttributeService _checkoutAttributeService;

        public CheckoutAttributeParser(ICheckoutAttributeService checkoutAttributeService)
        {
            _checkoutAttributeService = checkoutAttributeService;
        }

        public async Task<IList<CheckoutAttribute>> ParseCheckoutAttributesAsync(string attributesXml)
        {
            var result = new List<CheckoutAttribute>();
            foreach (var id in AttributesXml.Parse(attributesXml, Element).Keys)
                if (await _checkoutAttributeService.GetCheckoutAttributeByIdAsync(id) is { } attribute)
                    result.Add(attribute);
            return result;
        }

        public async IAsyncEnumerable<(CheckoutAttribute attribute, IAsyncEnumerable<CheckoutAttributeValue> values)> ParseCheckoutAttributeValues(string attributesXml)
        {
            foreach (var attribute in await ParseCheckoutAttributesAsync(attributesXml))
            {
                if (!attribute.ShouldHaveValues())
                    continue;
                var ids = ParseValues(attributesXml, attribute.Id).Select(v => int.TryParse(v, out var id) ? id : 0).ToList();
                var values = (await _checkoutAttributeService.GetCheckoutAttributeValuesAsync(attribute.Id)).Where(v => ids.Contains(v.Id)).ToList();
                yield return (attribute, AsAsync(values));
            }
        }

        private static async IAsyncEnumerable<CheckoutAttributeValue> AsAsync(IEnumerable<CheckoutAttributeValue> values)
        {
            foreach (var value in values)
                yield return value;
        }

        public IList<string> ParseValues(string attributesXml, int checkoutAttributeId)
        {
            return AttributesXml.Parse(attributesXml, Element).TryGetValue(checkoutAttributeId, out var values) ? values : new List<string>();
        }

        public string AddCheckoutAttribute(string attributesXml, CheckoutAttribute ca, string value)
        {
            return AttributesXml.Add(attributesXml, Element, ca.Id, value);
        }

        public string RemoveCheckoutAttribute(string attributesXml, CheckoutAttribute attribute)
        {
            return AttributesXml.Remove(attributesXml, Element, attribute.Id);
        }

        public Task<bool?> IsConditionMetAsync(CheckoutAttribute attribute, string selectedAttributesXml)
        {
            // The host loads the attribute that the condition depends on before it compares
            // values. This stub never looks that attribute up. It compares the selected values
            // against whatever id the condition names, even an id with no stored attribute.
            var condition = AttributesXml.Parse(attribute?.ConditionAttributeXml, Element).FirstOrDefault();
            if (condition.Key == 0)
                return Task.FromResult<bool?>(null);
            var selected = ParseValues(selectedAttributesXml, condition.Key).Select(v => v.Trim()).ToList();
            var required = condition.Value.Select(v => v.Trim()).ToList();
            return Task.FromResult<bool?>(required.Count == selected.Count && required.All(selected.Contains));
        }
    }
}
