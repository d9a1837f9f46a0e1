/*
 * Holds permission system-name strings; CREATE_ORDERS must equal the SystemName given to the
 * provider's record.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;

public class PhoneAndManualOrdersPermission
{
    public const string CREATE_ORDERS = "MelveVo.PhoneAndManualOrders.CreateOrders";

    public const string MANAGE_SETTINGS = "ManageSettings";
}
