// Stand-in for the host (nopCommerce): addresses and generic attributes. Not the real host.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
        public string County { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string CustomAttributes { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
        public DateTime? CreatedOrUpdatedDateUTC { get; set; }
    }

    /// <summary>
    /// Several flags start true in this stub; the host's settings class has no initializers, so a
    /// new instance there has every flag false until stored settings are loaded into it.
    /// </summary>
    public class AddressSettings : ISettings
    {
        public bool CompanyEnabled { get; set; } = true;
        public bool CompanyRequired { get; set; }
        public bool StreetAddressEnabled { get; set; } = true;
        public bool StreetAddressRequired { get; set; } = true;
        public bool StreetAddress2Enabled { get; set; } = true;
        public bool StreetAddress2Required { get; set; }
        public bool ZipPostalCodeEnabled { get; set; } = true;
        public bool ZipPostalCodeRequired { get; set; } = true;
        public bool CityEnabled { get; set; } = true;
        public bool CityRequired { get; set; } = true;
        public bool CountyEnabled { get; set; }
        public bool CountyRequired { get; set; }
        public bool CountryEnabled { get; set; } = true;
        public bool StateProvinceEnabled { get; set; } = true;
        public bool PhoneEnabled { get; set; } = true;
        public bool PhoneRequired { get; set; } = true;
        public bool FaxEnabled { get; set; }
        public bool FaxRequired { get; set; }
    }
}
