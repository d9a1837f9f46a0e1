// Stand-in for the host (nopCommerce): product price calculation and rounding. Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;

namespace Nop.Services.Catalog
{
    public interface IPriceCalculationService
    {
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1);
        Task<decimal> GetProductAttributeValuePriceAdjustmentAsync(Product product, ProductAttributeValue value, Customer customer);
        Task<decimal> RoundPriceAsync(decimal value, Currency currency = null);
    }

    public class PriceCalculationService : IPriceCalculationService
    {
        public async Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1)
        {
            // No discounts or tier prices ever apply, and customer, includeDiscounts and quantity
            // are ignored, unlike nopCommerce; a price of 10.005 gives 10.01 for both prices.
            var price = await RoundPriceAsync(Math.Max(product.Price + additionalCharge, decimal.Zero));
            return (price, price, decimal.Zero, new List<Discount>());
        }

        public async Task<decimal> GetProductAttributeValuePriceAdjustmentAsync(Product product, ProductAttributeValue value, Customer customer)
        {
            return await RoundPriceAsync(value.PriceAdjustmentUsePercentage ? product.Price * value.PriceAdjustment / 100M : value.PriceAdjustment);
        }

        public Task<decimal> RoundPriceAsync(decimal value, Currency currency = null)
        {
            return Task.FromResult(Math.Round(value, 2, MidpointRounding.AwayFromZero));
        }
    }
}
