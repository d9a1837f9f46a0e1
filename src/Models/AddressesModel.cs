/*
 * Carries a customer's address choices for an order: select-list entries, the chosen billing and
 * shipping address ids with rendered HTML, and shipping and same-address flags.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record AddressesModel : BaseNopModel
{
    public int CustomerId { get; set; }
    public bool RequiresShipping { get; set; }
    public IList<SelectListItem> AvailableAddresses { get; set; } = new List<SelectListItem>();
    public int BillingAddressId { get; set; }
    public string BillingAddressHtml { get; set; }
    public int ShippingAddressId { get; set; }
    public string ShippingAddressHtml { get; set; }
    public bool ShipToSameAddress { get; set; }
}
