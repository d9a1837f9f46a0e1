// Stand-in for the host (nopCommerce): tax on prices at the rate of TaxSettings.DefaultTaxRate. Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer);
        Task<(decimal price, decimal taxRate)> GetCheckoutAttributePriceAsync(CheckoutAttribute ca, CheckoutAttributeValue cav, Customer customer);
        Task<(decimal price, decimal taxRate)> GetCheckoutAttributePriceAsync(CheckoutAttribute ca, CheckoutAttributeValue cav, bool includingTax, Customer customer);
        Task<(decimal price, decimal taxRate)> GetPaymentMethodAdditionalFeeAsync(decimal price, bool includingTax, Customer customer);
    }

    public class TaxService : ITaxService
    {
        private readonly TaxSettings _taxSettings;

        public TaxService(TaxSettings taxSettings)
        {
            _taxSettings = taxSettings;
        }

        /// <summary>
        /// This stub applies one flat rate from TaxSettings and ignores the customer; nopCommerce
        /// gets the rate from the active tax provider and honours tax-exempt customers.
        /// </summary>
        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer)
        {
            return Task.FromResult(Apply(price, includingTax, product.IsTaxExempt ? 0 : _taxSettings.DefaultTaxRate));
        }

        public Task<(decimal price, decimal taxRate)> GetCheckoutAttributePriceAsync(CheckoutAttribute ca, CheckoutAttributeValue cav, Customer customer)
        {
            return GetCheckoutAttributePriceAsync(ca, cav, _taxSettings.TaxDisplayType == TaxDisplayType.IncludingTax, customer);
        }

        public Task<(decimal price, decimal taxRate)> GetCheckoutAttributePriceAsync(CheckoutAttribute ca, CheckoutAttributeValue cav, bool includingTax, Customer customer)
        {
            return Task.FromResult(Apply(cav?.PriceAdjustment ?? 0, includingTax, ca.IsTaxExempt ? 0 : _taxSettings.DefaultTaxRate));
        }

        /// <summary>
        /// This fee is always taxed here, whereas nopCommerce taxes it only when
        /// PaymentMethodAdditionalFeeIsTaxable is set.
        /// </summary>
        public Task<(decimal price, decimal taxRate)> GetPaymentMethodAdditionalFeeAsync(decimal price, bool includingTax, Customer customer)
        {
            return Task.FromResult(Apply(price, includingTax, _taxSettings.DefaultTaxRate));
        }

        private (decimal, decimal) Apply(decimal price, bool includingTax, decimal rate)
        {
            if (rate <= 0 || price == 0)
                return (price, rate);
            if (_taxSettings.PricesIncludeTax)
                return (includingTax ? price : price / (1 + rate / 100M), rate);
            return (includingTax ? price * (1 + rate / 100M) : price, rate);
        }
    }
}
