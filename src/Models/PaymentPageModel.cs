/*
 * Carries what a payment page view renders for one order: customer name, cart lines, addresses,
 * shipping choice, totals, the selected payment method and its view component, widget markup and
 * warnings. It is a record of settable properties with no logic of its own. The constructor only
 * makes sure the lists and totals start non-null. Every other property stays null, zero or false
 * until a caller sets it.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models
{
    public record PaymentPageModel : BaseNopModel
    {
        /// <summary>
        /// Starts Items, Warnings and PaymentWidgets as empty lists and Totals as a new instance,
        /// so a page with nothing added still iterates safely; setters can later replace them with
        /// null.
        /// </summary>
        public PaymentPageModel()
        {
            Items = new List<CartItemModel>();
            Totals = new TotalsModel();
            Warnings = new List<string>();
            PaymentWidgets = new List<PaymentWidgetModel>();
        }

        #region Properties

        public Guid Token { get; set; }

        public string StoreName { get; set; }

        public string UnavailableMessage { get; set; }

        public int RefreshSeconds { get; set; }

        public bool OpenedByAdmin { get; set; }

        public string CustomerFullName { get; set; }

        public IList<CartItemModel> Items { get; set; }

        public string CheckoutAttributeInfo { get; set; }

        public string BillingAddressHtml { get; set; }

        public bool RequiresShipping { get; set; }

        public string ShippingAddressHtml { get; set; }

        public string ShippingMethod { get; set; }

        public bool IsPickupInStore { get; set; }

        public TotalsModel Totals { get; set; }

        public bool PaymentRequired { get; set; }

        public string PaymentMethodSystemName { get; set; }

        public string PaymentMethodName { get; set; }

        public string PaymentMethodDescription { get; set; }

        public string PaymentViewComponent { get; set; }

        public IList<PaymentWidgetModel> PaymentWidgets { get; set; }

        public string PaymentInfoHtml { get; set; }

        public string HeadWidgetsHtml { get; set; }

        public string BodyStartWidgetsHtml { get; set; }

        public string BodyEndWidgetsHtml { get; set; }

        public bool TermsOfServiceEnabled { get; set; }

        public IList<string> Warnings { get; set; }

        #endregion
    }
}
