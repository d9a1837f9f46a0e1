// Stand-in for the host (nopCommerce): order, cart, checkout-attribute, gift-card entities, enums and settings. Not the real host.
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public int? PickupAddressId { get; set; }
        public bool PickupInStore { get; set; }
        public int OrderStatusId { get; set; }
        public OrderStatus OrderStatus { get => (OrderStatus)OrderStatusId; set => OrderStatusId = (int)value; }
        public int ShippingStatusId { get; set; }
        public ShippingStatus ShippingStatus { get => (ShippingStatus)ShippingStatusId; set => ShippingStatusId = (int)value; }
        public int PaymentStatusId { get; set; }
        public PaymentStatus PaymentStatus { get => (PaymentStatus)PaymentStatusId; set => PaymentStatusId = (int)value; }
        public string PaymentMethodSystemName { get; set; }
        public string CustomerCurrencyCode { get; set; }
        /// <summary>
        /// Starts at 1 here; the host's Order has no initializer, so a new one there has a rate of
        /// 0.
        /// </summary>
        public decimal CurrencyRate { get; set; } = 1;
        public int CustomerLanguageId { get; set; }
        public decimal OrderSubtotalInclTax { get; set; }
        public decimal OrderSubtotalExclTax { get; set; }
        public decimal OrderSubTotalDiscountInclTax { get; set; }
        public decimal OrderSubTotalDiscountExclTax { get; set; }
        public decimal OrderShippingInclTax { get; set; }
        public decimal OrderShippingExclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
        public decimal OrderTax { get; set; }
        public decimal OrderDiscount { get; set; }
        public decimal OrderTotal { get; set; }
        public int RedeemedRewardPoints { get; set; }
        public decimal RedeemedRewardPointsAmount { get; set; }
        public string CheckoutAttributeDescription { get; set; }
        public string CheckoutAttributesXml { get; set; }
        public string ShippingMethod { get; set; }
        public string ShippingRateComputationMethodSystemName { get; set; }
        public string CustomOrderNumber { get; set; }
        public string AdminComment { get; set; }
        public DateTime? PaidDateUtc { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public Guid OrderItemGuid { get; set; }
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public decimal UnitPriceExclTax { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal PriceExclTax { get; set; }
        public decimal DiscountAmountInclTax { get; set; }
        public decimal DiscountAmountExclTax { get; set; }
        public string AttributeDescription { get; set; }
        public string AttributesXml { get; set; }
        public DateTime? RentalStartDateUtc { get; set; }
        public DateTime? RentalEndDateUtc { get; set; }
    }

    public class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int StoreId { get; set; }
        public int ShoppingCartTypeId { get; set; } = (int)ShoppingCartType.ShoppingCart;
        public ShoppingCartType ShoppingCartType { get => (ShoppingCartType)ShoppingCartTypeId; set => ShoppingCartTypeId = (int)value; }
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public string AttributesXml { get; set; }
        public decimal CustomerEnteredPrice { get; set; }
        public int Quantity { get; set; }
        public DateTime? RentalStartDateUtc { get; set; }
        public DateTime? RentalEndDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public class CheckoutAttribute : BaseEntity
    {
        public string Name { get; set; }
        public string TextPrompt { get; set; }
        public bool IsRequired { get; set; }
        public bool ShippableProductRequired { get; set; }
        public bool IsTaxExempt { get; set; }
        public int TaxCategoryId { get; set; }
        public int AttributeControlTypeId { get; set; }
        public AttributeControlType AttributeControlType { get => (AttributeControlType)AttributeControlTypeId; set => AttributeControlTypeId = (int)value; }
        public int DisplayOrder { get; set; }
        public bool LimitedToStores { get; set; }
        public string DefaultValue { get; set; }
        public string ConditionAttributeXml { get; set; }
    }

    public class CheckoutAttributeValue : BaseEntity
    {
        public int CheckoutAttributeId { get; set; }
        public string Name { get; set; }
        public string ColorSquaresRgb { get; set; }
        public decimal PriceAdjustment { get; set; }
        public decimal WeightAdjustment { get; set; }
        public bool IsPreSelected { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class GiftCard : BaseEntity
    {
        public int GiftCardTypeId { get; set; }
        public decimal Amount { get; set; }
        public bool IsGiftCardActivated { get; set; }
        public string GiftCardCouponCode { get; set; }
        public string RecipientName { get; set; }
        public string RecipientEmail { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class GiftCardUsageHistory : BaseEntity
    {
        public int GiftCardId { get; set; }
        public int UsedWithOrderId { get; set; }
        public decimal UsedValue { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class AppliedGiftCard
    {
        public decimal AmountCanBeUsed { get; set; }
        public GiftCard GiftCard { get; set; }
    }

    public class RewardPointsHistory : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int Points { get; set; }
        public decimal UsedAmount { get; set; }
        public string Message { get; set; }
        public int? UsedWithOrderId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public enum ShoppingCartType
    {
        /// <summary>
        /// Only ShoppingCart is named; the host also has Wishlist (2), which casts to an unnamed
        /// value here.
        /// </summary>
        ShoppingCart = 1
    }

    /// <summary>
    /// The host also names Complete (30); a stored status of 30 casts to an unnamed value in this
    /// stub.
    /// </summary>
    public enum OrderStatus
    {
        Pending = 10,
        Processing = 20,
        Cancelled = 40
    }

    /// <summary>
    /// The host also names Authorized (20) and PartiallyRefunded (35), which are unnamed in this
    /// stub.
    /// </summary>
    public enum PaymentStatus
    {
        Pending = 10,
        Paid = 30,
        Refunded = 40,
        Voided = 50
    }

    /// <summary>
    /// The host also names PartiallyShipped (25), Shipped (30) and Delivered (40), which are
    /// unnamed in this stub.
    /// </summary>
    public enum ShippingStatus
    {
        ShippingNotRequired = 10,
        NotYetShipped = 20
    }

    /// <summary>
    /// AnonymousCheckoutAllowed starts true here; the host's class has no initializers, so it is
    /// false there until stored settings are loaded.
    /// </summary>
    public class OrderSettings : ISettings
    {
        public bool AnonymousCheckoutAllowed { get; set; } = true;
        public bool TermsOfServiceOnOrderConfirmPage { get; set; }
        public bool AutoUpdateOrderTotalsOnEditingOrder { get; set; }
    }

    public class RewardPointsSettings : ISettings
    {
        public bool Enabled { get; set; } = true;
        public decimal ExchangeRate { get; set; } = 1;
        public int MinimumRewardPointsToUse { get; set; }
    }

    public class ShoppingCartSettings : ISettings
    {
        public bool CartsSharedBetweenStores { get; set; }
    }
}
