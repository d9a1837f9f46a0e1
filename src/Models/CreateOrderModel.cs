/*
 * A record model for an order-creation page, holding scalar settings, nested sub-models and option
 * lists together in one object. Its constructor gives every collection and nested model property
 * an empty instance up front, so code that reads or binds the model does not have to check those
 * members for null. The Rendering namespace is imported because AvailableLanguages holds
 * SelectListItem entries.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record CreateOrderModel : BaseNopModel
{
    /// <summary>
    /// Scalar properties are left at their type defaults: zero for the ids, false for the flags and
    /// null for the nullable strings. AdminComment is also left unset here even though its type is
    /// a non-nullable string.
    /// </summary>
    public CreateOrderModel()
    {
        // Nested models are created empty rather than left null, so member access such as Customer
        // or Addresses works on a freshly constructed model.
        Customer = new CustomerInfoModel();
        NewCustomer = new NewCustomerModel();
        Panels = new OrderPanelsModel();
        Addresses = new AddressesModel();
        // Collections start as empty lists that can be appended to, so a model with no data
        // behaves like one with zero items, not a missing list.
        CheckoutAttributes = new List<PhoneOrderCheckoutAttributeModel>();
        ProductSearch = new ProductLookupSearchModel();
        Countries = new List<CountryLookupModel>();
        Warnings = new List<string>();
        AvailableStores = new List<StoreLinkModel>();
        AvailableLanguages = new List<SelectListItem>();
        AvailableCurrencies = new List<CurrencyOptionModel>();
    }

    #region Properties

    public int CustomerId
    {
        get;
        set;
    }

    public int PhoneOrderId
    {
        get;
        set;
    }

    public int StoreId
    {
        get;
        set;
    }

    public bool StoreInUrl
    {
        get;
        set;
    }

    public IList<StoreLinkModel> AvailableStores
    {
        get;
        set;
    }

    public bool PayByAdminInWindow
    {
        get;
        set;
    }

    public string? PaymentHost
    {
        get;
        set;
    }

    public int CurrencyId
    {
        get;
        set;
    }

    public IList<CurrencyOptionModel> AvailableCurrencies
    {
        get;
        set;
    }

    public int LanguageId
    {
        get;
        set;
    }

    public IList<SelectListItem> AvailableLanguages
    {
        get;
        set;
    }

    public string? DefaultOrderDate
    {
        get;
        set;
    }

    public string? TimeZoneName
    {
        get;
        set;
    }

    public bool AwaitingPayment
    {
        get;
        set;
    }

    public string? PaymentUrl
    {
        get;
        set;
    }

    /// <summary>
    /// The attribute ties this property's display label to a localized resource key, so the label
    /// text comes from the localization resources and not from the property name.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Order.AdminComment")]
    public string AdminComment
    {
        get;
        set;
    }

    public CustomerInfoModel Customer
    {
        get;
        set;
    }

    public NewCustomerModel NewCustomer
    {
        get;
        set;
    }

    public OrderPanelsModel Panels
    {
        get;
        set;
    }

    public AddressesModel Addresses
    {
        get;
        set;
    }

    public IList<PhoneOrderCheckoutAttributeModel> CheckoutAttributes
    {
        get;
        set;
    }

    public bool SaveCheckoutAttributesOnLoad
    {
        get;
        set;
    }

    public ProductLookupSearchModel ProductSearch
    {
        get;
        set;
    }

    public IList<string?> Warnings
    {
        get;
        set;
    }

    public bool AllowPriceOverride
    {
        get;
        set;
    }

    public bool AllowMarkAsPaid
    {
        get;
        set;
    }

    public bool AllowPayByAdmin
    {
        get;
        set;
    }

    public bool AllowChangeOrderDate
    {
        get;
        set;
    }

    public bool ShowProductPictures
    {
        get;
        set;
    }

    public bool AnonymousCheckoutAllowed
    {
        get;
        set;
    }

    public string? GoogleMapsApiKey
    {
        get;
        set;
    }

    public string? GoogleMapsCountryRestriction
    {
        get;
        set;
    }

    public IList<CountryLookupModel> Countries
    {
        get;
        set;
    }

    #endregion
}
