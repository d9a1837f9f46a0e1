/*
 * Describes a paged product search and its result rows. The search model carries the customer and
 * store, category, manufacturer and vendor select lists with their chosen ids, a name text and an
 * in-stock filter. Each result row carries identity, SKU, picture URL, price as both a decimal and
 * a string, stock text and availability flags.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record ProductLookupModel : BaseNopEntityModel
{
    public string Name { get; set; }
    public string Sku { get; set; }
    public string PictureUrl { get; set; }
    /// <summary>
    /// The numeric price is held beside the string Price, for code that needs the number rather
    /// than display text.
    /// </summary>
    public decimal PriceValue { get; set; }
    public string Price { get; set; }
    public string StockMessage { get; set; }
    public bool InStock { get; set; }
    public bool Published { get; set; }
    public bool RequiresConfiguration { get; set; }
    public bool CanBeAdded { get; set; }
    public int CombinationId { get; set; }
}

public record ProductLookupSearchModel : BaseSearchModel
{
    public int CustomerId { get; set; }
    public int StoreId { get; set; }
    public IList<SelectListItem> AvailableCategories { get; set; } = new List<SelectListItem>();
    public IList<SelectListItem> AvailableManufacturers { get; set; } = new List<SelectListItem>();
    public IList<SelectListItem> AvailableVendors { get; set; } = new List<SelectListItem>();
    public int SearchCategoryId { get; set; }
    public int SearchManufacturerId { get; set; }
    public int SearchVendorId { get; set; }
    public string SearchProductName { get; set; }
    public bool SearchInStockOnly { get; set; }
}

/// <summary>
/// The base record supplies the row collection and paging counts; this type adds no members of its
/// own.
/// </summary>
public record ProductLookupListModel : BasePagedListModel<ProductLookupModel>;
