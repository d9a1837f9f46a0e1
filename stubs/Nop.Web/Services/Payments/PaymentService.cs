// Stand-in for the host (nopCommerce): payment fees and payment processing through the selected payment method. Not the real host.
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;

namespace Nop.Services.Payments
{
    public interface IPaymentService
    {
        Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart, string paymentMethodSystemName);
        Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest);
    }

    public class PaymentService : IPaymentService
    {
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPriceCalculationService _priceCalculationService;

        public PaymentService(IPaymentPluginManager paymentPluginManager, IPriceCalculationService priceCalculationService)
        {
            _paymentPluginManager = paymentPluginManager;
            _priceCalculationService = priceCalculationService;
        }

        public async Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart, string paymentMethodSystemName)
        {
            var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(paymentMethodSystemName);
            if (paymentMethod == null)
                return decimal.Zero;
            // This stub always rounds the fee, whereas nopCommerce rounds it only when
            // ShoppingCartSettings.RoundPricesDuringCalculation is set.
            return await _priceCalculationService.RoundPriceAsync(Math.Max(await paymentMethod.GetAdditionalHandlingFeeAsync(cart), decimal.Zero));
        }

        public async Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
        {
            if (processPaymentRequest.OrderTotal == decimal.Zero)
                return new ProcessPaymentResult { NewPaymentStatus = PaymentStatus.Paid };
            var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(processPaymentRequest.PaymentMethodSystemName);
            // A payment method that cannot be loaded gives a result carrying an error here, where
            // nopCommerce throws a NopException.
            if (paymentMethod == null || !_paymentPluginManager.IsPluginActive(paymentMethod))
                return new ProcessPaymentResult { Errors = { "Payment method couldn't be loaded" } };
            return await paymentMethod.ProcessPaymentAsync(processPaymentRequest);
        }

        public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            var order = postProcessPaymentRequest.Order;
            if (order == null || order.PaymentStatus == PaymentStatus.Paid)
                return;
            var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
            if (paymentMethod != null)
                await paymentMethod.PostProcessPaymentAsync(postProcessPaymentRequest);
        }
    }
}
