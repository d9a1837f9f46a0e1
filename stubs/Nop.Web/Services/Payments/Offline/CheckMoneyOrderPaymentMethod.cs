// Stand-in for the host (nopCommerce): an offline payment method ("Check / Money Order") with a one-field payment form. Not the real host.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Services.Plugins;

namespace Nop.Services.Payments.Offline
{
    public class CheckMoneyOrderPaymentSettings : ISettings
    {
        public string DescriptionText { get; set; } = "Send a check or money order and enter its reference.";
        public decimal AdditionalFee { get; set; }
    }

    public class CheckMoneyOrderPaymentMethod : BasePlugin, IPaymentMethod
    {
        public const string SystemName = "Payments.CheckMoneyOrder";
        public const string PaymentReferenceField = "PaymentReference";
        private readonly CheckMoneyOrderPaymentSettings _settings;

        public CheckMoneyOrderPaymentMethod(CheckMoneyOrderPaymentSettings settings)
        {
            _settings = settings;
            PluginDescriptor = new PluginDescriptor { SystemName = SystemName, FriendlyName = "Check / Money Order" };
        }

        public bool SupportsPhoneOrderPaymentPage => true;
        public bool SupportsAdminPhoneOrderPayment => true;
        public PaymentMethodType PaymentMethodType => PaymentMethodType.Standard;
        public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;
        public bool SkipPaymentInfo => false;

        /// <summary>
        /// Never hides the method, while the nopCommerce plug-in hides it when shippable products
        /// are required and the cart needs no shipping.
        /// </summary>
        public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart) => Task.FromResult(false);

        /// <summary>
        /// Returns the flat fee, while nopCommerce also adds a percentage of the cart total.
        /// </summary>
        public Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart) => Task.FromResult(_settings.AdditionalFee);

        //the reference is required where the payment form is submitted; without a form (an order placed by staff) the order stays pending
        public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
        {
            IList<string> warnings = new List<string>();
            // The nopCommerce plug-in returns no warnings here.
            if (form.ContainsKey(PaymentReferenceField) && string.IsNullOrWhiteSpace(form[PaymentReferenceField]))
                warnings.Add("Payment reference is required.");
            return Task.FromResult(warnings);
        }

        public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
        {
            var request = new ProcessPaymentRequest();
            var reference = form[PaymentReferenceField].ToString().Trim();
            if (!string.IsNullOrEmpty(reference))
                request.CustomValues[PaymentReferenceField] = reference;
            return Task.FromResult(request);
        }

        public Task<string> GetPaymentMethodDescriptionAsync() => Task.FromResult(_settings.DescriptionText);

        public string GetPublicViewComponentName() => PaymentCheckMoneyOrderViewComponent.ComponentName;

        /// <summary>
        /// Marks the payment Paid when a reference is present, while the nopCommerce plug-in always
        /// leaves it Pending.
        /// </summary>
        public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
        {
            var paid = processPaymentRequest.CustomValues.TryGetValue(PaymentReferenceField, out var reference)
                && !string.IsNullOrWhiteSpace(reference?.ToString());
            return Task.FromResult(new ProcessPaymentResult { NewPaymentStatus = paid ? PaymentStatus.Paid : PaymentStatus.Pending });
        }

        public Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest) => Task.CompletedTask;
    }

    [ViewComponent(Name = ComponentName)]
    public class PaymentCheckMoneyOrderViewComponent : ViewComponent
    {
        public const string ComponentName = "PaymentCheckMoneyOrder";
        private readonly CheckMoneyOrderPaymentSettings _settings;

        public PaymentCheckMoneyOrderViewComponent(CheckMoneyOrderPaymentSettings settings)
        {
            _settings = settings;
        }

        public IViewComponentResult Invoke()
        {
            return View("~/Views/Shared/Components/PaymentCheckMoneyOrder/Default.cshtml", _settings.DescriptionText);
        }
    }
}
