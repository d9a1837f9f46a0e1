/*
 * Holds the store, order and customer details shown after a payment completes, with a flag for
 * whether an administrator opened it and a link to the order in admin.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Models;

public record PaymentCompletedModel: BaseNopModel
{
    public string StoreName { get;set; }
    public int OrderId { get; set; }
    public string CustomOrderNumber { get; set; }
    /// <summary>
    /// Date and total are held as text, so they are formatted before this model is filled.
    /// </summary>
    public string OrderDate { get; set; }
    public string OrderTotal { get; set; }
    public string PaymentMethodName { get; set; }
    public bool OpenedByAdmin { get; set; }
    public string CustomerFullName { get; set; }
    public string AdminOrderUrl { get; set; }

}
