// Stand-in for the host (nopCommerce): the payment method plug-in contract. Not the real host.
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Orders;
using Nop.Services.Plugins;

namespace Nop.Services.Payments
{
    /// <summary>
    /// Omits the nopCommerce contract's capture, refund, void and recurring-payment members.
    /// </summary>
    public interface IPaymentMethod : IPlugin
    {
        PaymentMethodType PaymentMethodType { get; }
        RecurringPaymentType RecurringPaymentType { get; }
        bool SkipPaymentInfo { get; }
        Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart);
        Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart);
        Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form);
        Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form);
        Task<string> GetPaymentMethodDescriptionAsync();
        string GetPublicViewComponentName();
        Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest);
    }
}
