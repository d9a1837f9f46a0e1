/*
 * Carries payment flags and the available payment methods as a model record; the constructor
 * starts Methods as an empty list rather than null.
 */
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models
{
    public record PaymentModel : BaseNopModel
    {
        public bool PaymentRequired { get; set; }
        public bool PayByAdminSupported { get; set; }
        public IList<PaymentMethodModel> Methods { get; set; }
        public PaymentModel() 
        {
            Methods = new List<PaymentMethodModel>();
        }
    }
}
