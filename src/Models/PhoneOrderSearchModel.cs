/*
 * Holds the filters for searching phone orders and declares the paged list model that carries the
 * matching rows.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record PhoneOrderSearchModel : BaseSearchModel
{
    public PhoneOrderSearchModel()
    {
        // Starts the status choices as an empty list so items can be added without a null check.
        AvailableStatuses = new List<SelectListItem>();
    }
    /// <summary>
    /// Labels come from localized resource keys rather than fixed text.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.List.SearchStatus")]
    public int SearchStatusId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.List.SearchEmail")]
    public string SearchEmail { get; set; }
    
    public IList<SelectListItem> AvailableStatuses { get; set; }
}

/// <summary>
/// Adds nothing to the base paged list; it only fixes the row type.
/// </summary>
public record PhoneOrderListModel : BasePagedListModel<PhoneOrderModel>;
