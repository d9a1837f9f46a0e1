/*
 * Extension methods on IPermissionService that report asynchronously whether authorization
 * succeeds for nopCommerce's built-in order, customer or product management permission, each
 * making one AuthorizeAsync call with the matching StandardPermissionProvider record.
 */
using System.Threading.Tasks;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;

public static class NativePagePermissionExtensions
{
    public static Task<bool> CanOpenOrderPageAsync(this IPermissionService permissionService)
    {
        // Nothing is cached here, so every call asks the permission service again.
        return permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders);
    }

    public static Task<bool> CanOpenCustomerPageAsync(this IPermissionService permissionService)
    {
        return permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers);
    }

    public static Task<bool> CanOpenProductPageAsync(this IPermissionService permissionService)
    {
        return permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts);
    }
}
