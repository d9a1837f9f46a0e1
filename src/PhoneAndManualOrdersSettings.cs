/*
 * Holds the plugin's stored configuration. The plugin class saves defaults for it on install,
 * reads Enabled when building the admin menu, and migrates it through Version on update. The
 * remaining members govern order overrides, payment links, drafts, quick search, pictures and
 * debug output.
 */
using Nop.Core.Configuration;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public class PhoneAndManualOrdersSettings : ISettings
    {
        public bool Enabled { get; set; }


        public string GoogleMapsApiKey { get; set; }
        public string GoogleMapsCountryRestriction { get; set; }
        public int DefaultCountryId { get; set; }

        public bool AllowPriceOverride { get; set; }
        public bool AllowShippingRateOverride { get; set; }
        public bool AllowCustomShippingOption { get; set; }
        public bool AllowMarkAsPaid { get; set; }
        public bool AllowPayByAdmin { get; set; }
        public bool AllowChangeOrderDate { get; set; }


        public int PaymentLinkLifetimeHours { get; set; }
        public bool PaymentLinkRequireLogin { get; set; }
        /// <summary>
        /// Not included in the install defaults, so its value is whatever the setting store
        /// supplies.
        /// </summary>
        public List<string> PhoneOrderOnlyPaymentMethods { get; set; }

        public int DraftLifetimeDays { get; set; }
        public bool SendWelcomeMessageToNewCustomer { get; set; }
        public int QuickSearchResults { get; set; }

        public bool ShowProductPictures { get; set; }

        /// <summary>
        /// Compared with PluginLog.ReleaseVersion on update; a value below 101 turns
        /// AllowChangeOrderDate on.
        /// </summary>
        public int Version { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
    }
}
