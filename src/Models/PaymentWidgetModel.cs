/*
 * Pairs a widget zone name with the view component rendered in it.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models
{
    public record PaymentWidgetModel : BaseNopModel
    {
        #region Properties

        public string WidgetZone { get; set; }

        public string ViewComponent { get; set; }

        #endregion
    }
}
