/*
 * Declares the plugin's single order-creation permission to nopCommerce's permission system and,
 * as its default, grants it to the Administrators role only.
 */
using System.Collections.Generic;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;

public class PhoneAndManualOrdersPermissionProvider : IPermissionProvider
{
    /// <summary>
    /// One shared static record is returned by both methods, and its SystemName comes from the
    /// CREATE_ORDERS constant so checks by that string find it.
    /// </summary>
    public static readonly PermissionRecord CreateOrders = new()
    {
        Name = "MelveVo.PhoneAndManualOrders.PermissionCreateOrders.Name",
        SystemName = PhoneAndManualOrdersPermission.CREATE_ORDERS,
        Category = "MelveVo.PhoneAndManualOrders.PermissionCategory"
    };

    //provide permissions
    public virtual IEnumerable<PermissionRecord> GetPermissions()
    {
        return new[] { CreateOrders };
    }

    // provide defalut permissions
    public virtual HashSet<(string systemRoleName, PermissionRecord[] permissions)> GetDefaultPermissions()
    {
        // Each tuple pairs one role name with the records granted to it by default.
        return new HashSet<(string, PermissionRecord[])>
        {
            (
                NopCustomerDefaults.AdministratorsRoleName,
                new[] { CreateOrders }
            )
        };
    }
}
