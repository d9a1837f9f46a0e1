/*
 * Holds the values shown and edited on the plugin's admin settings page as a nopCommerce view
 * model. Each property with a NopResourceDisplayName attribute gets its label from that
 * localization key. The IList<SelectListItem> properties carry the drop-down options shown beside
 * the matching values. The constructor creates every list empty, so a view can enumerate them
 * before anything fills them.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models
{
    /// <summary>
    /// Declared as a record because BaseNopModel is one. ISettingsModel is the nopCommerce
    /// interface that requires ActiveStoreScopeConfiguration.
    /// </summary>
    public record PhoneOrderSettingsModel : BaseNopModel, ISettingsModel
    {

        #region Ctor

        public PhoneOrderSettingsModel()
        {
            AvailableCountries = new List<SelectListItem>();
            // The target-typed new() creates a List<string>. It holds the chosen method values,
            // while AvailablePhoneOrderOnlyPaymentMethods holds the options to pick from.
            PhoneOrderOnlyPaymentMethods = new();
            AvailablePhoneOrderOnlyPaymentMethods = new List<SelectListItem>();
        }

        #endregion

        #region Properties


        /// <summary>
        /// Identifies the store whose settings are being edited. Under the nopCommerce convention,
        /// 0 means the shared value for all stores.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.GoogleMapsApiKey")]
        public string GoogleMapsApiKey { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.GoogleMapsCountryRestriction")]
        public string GoogleMapsCountryRestriction { get; set; }

        /// <summary>
        /// Only the selected country id is kept here. AvailableCountries supplies the drop-down
        /// options, and their SelectListItem values are strings that model binding converts to this
        /// int.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.DefaultCountry")]
        public int DefaultCountryId { get; set; }
        public IList<SelectListItem> AvailableCountries { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowPriceOverride")]
        public bool AllowPriceOverride { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowShippingRateOverride")]
        public bool AllowShippingRateOverride { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowCustomShippingOption")]
        public bool AllowCustomShippingOption { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowMarkAsPaid")]
        public bool AllowMarkAsPaid { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowPayByAdmin")]
        public bool AllowPayByAdmin { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.AllowChangeOrderDate")]
        public bool AllowChangeOrderDate { get; set; }

        /// <summary>
        /// This is a whole number of hours. The model sets no range, so 0 or a negative value
        /// passes through unchecked.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.PaymentLinkLifetimeHours")]
        public int PaymentLinkLifetimeHours { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.PaymentLinkRequireLogin")]
        public bool PaymentLinkRequireLogin { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.PhoneOrderOnlyPaymentMethods")]
        public List<string> PhoneOrderOnlyPaymentMethods { get; set; }
        public IList<SelectListItem> AvailablePhoneOrderOnlyPaymentMethods { get; set; }

        /// <summary>
        /// Like PaymentLinkLifetimeHours, this count of days has no bounds check in the model.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.DraftLifetimeDays")]
        public int DraftLifetimeDays { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.SendWelcomeMessageToNewCustomer")]
        public bool SendWelcomeMessageToNewCustomer { get; set; }

        /// <summary>
        /// This is a plain int with no limit enforced here.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.QuickSearchResults")]
        public int QuickSearchResults { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.ShowProductPictures")]
        public bool ShowProductPictures { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.StoreUrl")]
        public string StoreUrl { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PhoneAndManualOrders.Settings.SerialNumber")]
        public string SerialNumber { get; set; }
        /// <summary>
        /// This property and the next have no display attribute. TrialPeriodEnd is a string rather
        /// than a date type, so whatever fills it decides its format.
        /// </summary>
        public LicenseStatus LicenseStatus { get; set; }
        public string TrialPeriodEnd { get; set; }

        /// <summary>
        /// This id has no display attribute.
        /// </summary>
        public int PaymentLinkMessageTemplateId { get; set; }
        #endregion
    }
}
