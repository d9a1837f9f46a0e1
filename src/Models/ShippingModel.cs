/*
 * Describes an order's shipping state for a view: flags for whether shipping applies, was
 * calculated and may be overridden or customized, plus the offered options, an optional custom
 * option, messages and a currency code.
 */
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models
{
    public record ShippingModel : BaseNopModel
    {
        public bool RequiresShipping { get; set; }
        public bool HasShippingAddress { get; set; }
        public bool Calculated { get; set; }
        public bool AllowRateOverride { get; set; }
        public bool AllowCustomOption { get; set; }
        public bool AutoUpdateOrderTotalsOnEditing { get; set; }
        public IList<ShippingOptionModel> Options { get; set; }
        public ShippingOptionModel CustomOption { get; set; }
        public IList<string> Messages { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Options and Messages start empty, so they are not null after construction; CustomOption
        /// stays null until set.
        /// </summary>
        public ShippingModel()
        {
            Options = new List<ShippingOptionModel>();
            Messages = new List<string>();
        }
    }
    public record ShippingOptionModel : BaseNopModel
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Description { get; set; }
        public bool IsPickupPoint { get; set; }
        public string PickupPointId { get; set; }   
        /// <summary>
        /// RateValue and the string Rate are separate properties, and nothing in this record keeps
        /// them in step.
        /// </summary>
        public decimal RateValue { get; set; }
        public string Rate { get; set; }
        public bool Selected { get; set; }
        public bool IsRateOverridden { get; set; }
    }
}
