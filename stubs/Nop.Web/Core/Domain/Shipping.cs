// Stand-in for the host (nopCommerce): shipping, payment, tax, media, messages, security, configuration and widget domain types. Not the real host.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Shipping
{
    public class ShippingOption
    {
        public string ShippingRateComputationMethodSystemName { get; set; }
        public decimal Rate { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? TransitDays { get; set; }
        public bool IsPickupInStore { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class PickupPoint
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProviderSystemName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string CountryCode { get; set; }
        public string ZipPostalCode { get; set; }
        public decimal PickupFee { get; set; }
        public string OpeningHours { get; set; }
        public int DisplayOrder { get; set; }
        public int? TransitDays { get; set; }
    }

    /// <summary>
    /// Starts true here, unlike the host's class, where it stays false until stored settings are
    /// loaded.
    /// </summary>
    public class ShippingSettings : ISettings
    {
        public bool AllowPickupInStore { get; set; } = true;
    }
}

namespace Nop.Core.Domain.Payments
{
    public class PaymentSettings : ISettings
    {
        public List<string> ActivePaymentMethodSystemNames { get; set; } = new();
        public bool SkipPaymentInfoStepForRedirectionPaymentMethods { get; set; }
        public bool ShowPaymentMethodDescriptions { get; set; } = true;
        /// <summary>
        /// 180 is a stub default; the host's PaymentSettings leaves this at 0 until stored settings
        /// are loaded.
        /// </summary>
        public int RegenerateOrderGuidInterval { get; set; } = 180;
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType
    {
        IncludingTax = 0,
        ExcludingTax = 10
    }

    public class TaxSettings : ISettings
    {
        /// <summary>
        /// ExcludingTax is preset here; with no initializer, the host's class starts at
        /// IncludingTax (0) until stored settings are loaded.
        /// </summary>
        public TaxDisplayType TaxDisplayType { get; set; } = TaxDisplayType.ExcludingTax;
        public bool PricesIncludeTax { get; set; }
        public bool AllowCustomersToSelectTaxDisplayType { get; set; }
        public bool HideZeroTax { get; set; }
        public bool HideTaxInOrderSummary { get; set; }
        public bool ForceTaxExclusionFromOrderSubtotal { get; set; }
        public bool DisplayTaxRates { get; set; }
        public decimal DefaultTaxRate { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public class Picture : BaseEntity
    {
        public string VirtualPath { get; set; }
    }

    public class Download : BaseEntity
    {
        public Guid DownloadGuid { get; set; }
        public string ContentType { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public class MessageTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string BccEmailAddresses { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
        public int? DelayBeforeSend { get; set; }
        public int AttachedDownloadId { get; set; }
        public int EmailAccountId { get; set; }
        public bool LimitedToStores { get; set; }
    }

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool EnableSsl { get; set; }
    }

    public class QueuedEmail : BaseEntity
    {
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int AttachedDownloadId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? DontSendBeforeDateUtc { get; set; }
        public int EmailAccountId { get; set; }
    }

    public class EmailAccountSettings : ISettings
    {
        /// <summary>
        /// Starts at 1 here; the host's settings class leaves it at 0 until stored settings are
        /// loaded.
        /// </summary>
        public int DefaultEmailAccountId { get; set; } = 1;
    }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
    }

    public class PermissionRecordCustomerRoleMapping : BaseEntity
    {
        public int PermissionRecordId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}
