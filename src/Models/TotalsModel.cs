/*
 * Carries an order's totals as display strings for the phone order summary. These cover the
 * subtotal and its discount, shipping with the chosen method, the payment fee and tax with
 * optional per-rate lines. They also cover the order total with its discount, the applied gift
 * cards and the redeemed reward points. IsEmpty and the display flags tell the view which parts
 * apply.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record TotalsModel : BaseNopModel
{
    public bool IsEmpty { get; set; }
    public string TaxDisplayHint { get; set; }
    public string SubTotal { get; set; }
    public string SubTotalDiscount { get; set; }
    public bool RequiresShipping { get; set; }
    public string Shipping { get; set; }
    public string SelectedShippingMethod { get; set; }
    public string PaymentMethodAdditionalFee { get; set; }
    public bool DisplayTax { get; set; }
    public bool DisplayTaxRates { get; set; }
    public string Tax { get; set; }
    public IList<TaxRateModel> TaxRates { get; set; } = new List<TaxRateModel>();
    public string OrderTotal { get; set; }
    /// <summary>
    /// The only numeric total, held beside the string OrderTotal for code that needs the number.
    /// </summary>
    public decimal OrderTotalValue { get; set; }
    public string OrderTotalDiscount { get; set; }
    public IList<TotalsGiftCardModel> GiftCards { get; set; } = new List<TotalsGiftCardModel>();
    public int RedeemedRewardPoints { get; set; }
    public string RedeemedRewardPointsAmount { get; set; }
}

public record TaxRateModel : BaseNopModel
{
    public string Rate { get; set; }
    public string Value { get; set; }
}

public record TotalsGiftCardModel : BaseNopEntityModel
{
    public string CouponCode { get; set; }
    public string Amount { get; set; }
    public string Remaining { get; set; }
}
