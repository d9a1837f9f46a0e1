/*
 * Groups the cart, shipping, payment, discount and totals panel models for one order in a single
 * record, tied to a customer by CustomerId.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record OrderPanelsModel : BaseNopModel
{
    #region Ctor

    public OrderPanelsModel()
    {
        // Creates all five panel models up front, so none of them is null after construction.
        Cart = new();
        Shipping = new();
        Payment = new();
        Discounts = new();
        Totals = new();
    }

    #endregion

    #region Properties

    public int CustomerId { get; set; }

    public CartModel Cart { get; set; }

    public ShippingModel Shipping { get; set; }

    public PaymentModel Payment { get; set; }

    public DiscountsModel Discounts { get; set; }

    public TotalsModel Totals { get; set; }

    #endregion
}
