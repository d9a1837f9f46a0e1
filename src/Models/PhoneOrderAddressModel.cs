/*
 * Pairs an admin address model with the customer it belongs to and flags that say which address
 * fields are enabled.
 */
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record PhoneOrderAddressModel : BaseNopModel
{
    public PhoneOrderAddressModel()
    {
        // Creating the address here means a new instance never starts with a null Address.
        Address = new AddressModel();
    }

    public int CustomerId { get; set; }

    /// <summary>
    /// Plain string; nothing in this model limits which address types it may hold.
    /// </summary>
    public string AddressType { get; set; }

    public AddressModel Address { get; set; }

    public bool CompanyEnabled { get; set; }

    public bool CountryEnabled { get; set; }

    public bool StateProvinceEnabled { get; set; }

    public bool CountyEnabled { get; set; }

    public bool CityEnabled { get; set; }

    public bool StreetAddressEnabled { get; set; }

    public bool StreetAddress2Enabled { get; set; }

    public bool ZipPostalCodeEnabled { get; set; }

    public bool PhoneEnabled { get; set; }

    public bool FaxEnabled { get; set; }
    
}
