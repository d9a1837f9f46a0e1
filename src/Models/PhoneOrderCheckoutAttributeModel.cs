/*
 * Shapes a checkout attribute for the phone order screen: its name, prompt, required and hidden
 * flags, control type and default value. It also holds a list of selectable values, each with a
 * name, colour-square RGB text, a pre-selection flag and price adjustment text.
 */
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record PhoneOrderCheckoutAttributeModel : BaseNopEntityModel
{
    public string Name { get; set; }
    public string TextPrompt { get; set; }
    public bool IsRequired { get; set; }
    public AttributeControlType AttributeControlType { get; set; }
    public string DefaultValue { get; set; }
    public bool IsHidden { get; set; }
    public IList<PhoneOrderCheckoutAttributeValueModel> Values { get; set; } = new List<PhoneOrderCheckoutAttributeValueModel>();
    /// <summary>
    /// Nullable, so an unset day, month or year can be told apart from a real value.
    /// </summary>
    public int? SelectedDay { get; set; }
    public int? SelectedMonth { get; set; }
    public int? SelectedYear { get; set; }
}

public record PhoneOrderCheckoutAttributeValueModel : BaseNopEntityModel
{
    public string Name { get; set; }
    public string ColorSquaresRgb { get; set; }
    public bool IsPreSelected { get; set; }
    public string PriceAdjustment { get; set; }
}
