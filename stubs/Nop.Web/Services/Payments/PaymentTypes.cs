// Stand-in for the host (nopCommerce): payment requests, results and enums. Not the real host.
using Nop.Core.Domain.Orders;

namespace Nop.Services.Payments
{
    public enum PaymentMethodType
    {
        Standard = 10,
        Redirection = 15
    }

    /// <summary>
    /// Only NotSupported is defined here; nopCommerce also defines Manual and Automatic.
    /// </summary>
    public enum RecurringPaymentType
    {
        NotSupported = 0
    }

    public class ProcessPaymentRequest
    {
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public Guid OrderGuid { get; set; }
        public DateTime? OrderGuidGeneratedOnUtc { get; set; }
        public decimal OrderTotal { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public Dictionary<string, object> CustomValues { get; set; } = new();
    }

    public class ProcessPaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
    }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }
}
