// Stand-in for the host (nopCommerce): admin-area view models (address, customer, add-product-to-order, system warning). Not the real host.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common
{
    public record AddressModel : BaseNopEntityModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public string CountryName { get; set; }
        public int? StateProvinceId { get; set; }
        public string StateProvinceName { get; set; }
        public string County { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }

        public bool FirstNameRequired { get; set; }
        public bool LastNameRequired { get; set; }
        public bool EmailRequired { get; set; }
        public bool CompanyEnabled { get; set; }
        public bool CompanyRequired { get; set; }
        public bool CountryEnabled { get; set; }
        public bool CountryRequired { get; set; }
        public bool StateProvinceEnabled { get; set; }
        public bool CountyEnabled { get; set; }
        public bool CountyRequired { get; set; }
        public bool CityEnabled { get; set; }
        public bool CityRequired { get; set; }
        public bool StreetAddressEnabled { get; set; }
        public bool StreetAddressRequired { get; set; }
        public bool StreetAddress2Enabled { get; set; }
        public bool StreetAddress2Required { get; set; }
        public bool ZipPostalCodeEnabled { get; set; }
        public bool ZipPostalCodeRequired { get; set; }
        public bool PhoneEnabled { get; set; }
        public bool PhoneRequired { get; set; }
        public bool FaxEnabled { get; set; }
        public bool FaxRequired { get; set; }

        public IList<SelectListItem> AvailableCountries { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableStates { get; set; } = new List<SelectListItem>();
    }

    /// <summary>
    /// This stub has only the Warning level. The host's enum has further levels, such as Pass and
    /// Fail.
    /// </summary>
    public enum SystemWarningLevel
    {
        Warning
    }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    public record CustomerModel : BaseNopEntityModel
    {
        public string Email { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }
        public string CustomerRoleNames { get; set; }
        public bool Active { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Orders
{
    public record AddProductToOrderModel : BaseNopModel
    {
        public int ProductId { get; set; }
        public int OrderId { get; set; }
        public string Name { get; set; }
        public decimal UnitPriceExclTax { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public int Quantity { get; set; } = 1;
        public List<ProductAttributeModel> ProductAttributes { get; set; } = new();

        public record ProductAttributeModel : BaseNopEntityModel
        {
            public int ProductAttributeId { get; set; }
            public string Name { get; set; }
            public string TextPrompt { get; set; }
            public bool IsRequired { get; set; }
            public string DefaultValue { get; set; }
            public AttributeControlType AttributeControlType { get; set; }
            public List<ProductAttributeValueModel> Values { get; set; } = new();
        }

        public record ProductAttributeValueModel : BaseNopEntityModel
        {
            public string Name { get; set; }
            public bool IsPreSelected { get; set; }
            public string PriceAdjustment { get; set; }
            public decimal PriceAdjustmentValue { get; set; }
        }
    }
}
