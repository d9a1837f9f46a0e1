// Stand-in for the host (nopCommerce): customer entities, enums and settings. Not the real host.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string AdminComment { get; set; }
        public int VendorId { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public bool IsSystemAccount { get; set; }
        public string SystemName { get; set; }
        public bool RequireReLogin { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime LastActivityDateUtc { get; set; }
        public int RegisteredInStoreId { get; set; }
        public int? BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public bool Active { get; set; }
        public bool IsSystemRole { get; set; }
        public bool OverrideTaxDisplayType { get; set; }
        public int DefaultTaxDisplayTypeId { get; set; }
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public class CustomerAddressMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int AddressId { get; set; }
    }

    public class CustomerPassword : BaseEntity
    {
        public int CustomerId { get; set; }
        public string Password { get; set; }
        public int PasswordFormatId { get; set; }
        public PasswordFormat PasswordFormat { get => (PasswordFormat)PasswordFormatId; set => PasswordFormatId = (int)value; }
        public DateTime CreatedOnUtc { get; set; }
    }

    /// <summary>
    /// Only Clear and Hashed are named here; the host also defines Encrypted as 2, so a stored
    /// PasswordFormatId of 2 casts to an unnamed value in this stub.
    /// </summary>
    public enum PasswordFormat
    {
        Clear = 0,
        Hashed = 1
    }

    public class CustomerSettings : ISettings
    {
        public bool UsernamesEnabled { get; set; }
        public PasswordFormat DefaultPasswordFormat { get; set; } = PasswordFormat.Clear;
        public bool CompanyEnabled { get; set; } = true;
    }

    public static class NopCustomerDefaults
    {
        public const string AdministratorsRoleName = "Administrators";
        public const string RegisteredRoleName = "Registered";
        public const string GuestsRoleName = "Guests";

        public const string FirstNameAttribute = "FirstName";
        public const string LastNameAttribute = "LastName";
        public const string PhoneAttribute = "Phone";
        public const string CompanyAttribute = "Company";
        public const string LanguageIdAttribute = "LanguageId";
        public const string CurrencyIdAttribute = "CurrencyId";
        public const string TaxDisplayTypeIdAttribute = "TaxDisplayTypeId";

        public const string CheckoutAttributes = "CheckoutAttributes";
        public const string DiscountCouponCodeAttribute = "DiscountCouponCode";
        public const string GiftCardCouponCodesAttribute = "GiftCardCouponCodes";
        public const string OfferedShippingOptionsAttribute = "OfferedShippingOptions";
        public const string SelectedShippingOptionAttribute = "SelectedShippingOption";
        public const string SelectedPickupPointAttribute = "SelectedPickupPoint";
        public const string SelectedPaymentMethodAttribute = "SelectedPaymentMethod";
        public const string UseRewardPointsDuringCheckoutAttribute = "UseRewardPointsDuringCheckout";
    }
}
