/*
 * Holds view data for an order's discounts: applied coupon codes with their discount names,
 * applied gift cards with the remaining amount as text, and the reward points switch, balance and
 * amount. The constructor starts both lists empty.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

/// <summary>
/// Represents a discount model
/// </summary>
public record DiscountsModel : BaseNopModel
{
    #region Ctor

    public DiscountsModel()
    {
        // Starting the lists empty lets code enumerate or add to them before anything is applied,
        // though the public setters can still replace them with null.
        AppliedCoupons = new List<AppliedCouponModel>();
        AppliedGiftCards = new List<AppliedGiftCardModel>();
    }

    #endregion

    #region Properties

    public IList<AppliedCouponModel> AppliedCoupons { get; set; }

    public IList<AppliedGiftCardModel> AppliedGiftCards { get; set; }

    public bool RewardPointsEnabled { get; set; }

    public int RewardPointsBalance { get; set; }

    /// <summary>
    /// Held as text, unlike the integer balance above.
    /// </summary>
    public string RewardPointsAmount { get; set; }

    public bool UseRewardPoints { get; set; }

    #endregion
}

/// <summary>
/// Represents a discount coupon code model
/// </summary>
public record AppliedCouponModel : BaseNopModel
{
    #region Properties

    public string CouponCode { get; set; }

    public string DiscountName { get; set; }

    #endregion
}

/// <summary>
/// Represents an applied gift card model
/// </summary>
public record AppliedGiftCardModel : BaseNopEntityModel
{
    #region Properties

    public string CouponCode { get; set; }

    public string Remaining { get; set; }

    #endregion
}
