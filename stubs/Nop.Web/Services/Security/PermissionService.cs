// Stand-in for the host (nopCommerce): permission records, their role mappings and the checks against the customer's roles. Not the real host.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;

namespace Nop.Services.Security
{
    public interface IPermissionProvider
    {
        IEnumerable<PermissionRecord> GetPermissions();
        HashSet<(string systemRoleName, PermissionRecord[] permissions)> GetDefaultPermissions();
    }

    public static class StandardPermissionProvider
    {
        /// <summary>
        /// These are five of nopCommerce's standard permission records; nopCommerce defines many
        /// more.
        /// </summary>
        public static readonly PermissionRecord AccessAdminPanel = new() { Name = "Access admin area", SystemName = "AccessAdminPanel", Category = "Standard" };
        public static readonly PermissionRecord ManageCustomers = new() { Name = "Admin area. Manage Customers", SystemName = "ManageCustomers", Category = "Customers" };
        public static readonly PermissionRecord ManageOrders = new() { Name = "Admin area. Manage Orders", SystemName = "ManageOrders", Category = "Orders" };
        public static readonly PermissionRecord ManageProducts = new() { Name = "Admin area. Manage Products", SystemName = "ManageProducts", Category = "Catalog" };
        public static readonly PermissionRecord ManageSettings = new() { Name = "Admin area. Manage Settings", SystemName = "ManageSettings", Category = "Configuration" };
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
        Task<bool> AuthorizeAsync(PermissionRecord permission, Customer customer);
        Task<bool> AuthorizeAsync(string permissionRecordSystemName);
        Task<bool> AuthorizeAsync(string permissionRecordSystemName, Customer customer);
        Task InstallPermissionsAsync(IPermissionProvider permissionProvider);
        Task UninstallPermissionsAsync(IPermissionProvider permissionProvider);
    }

    public class PermissionService : IPermissionService
    {
        private readonly IRepository<PermissionRecord> _permissionRepository;
        private readonly IRepository<PermissionRecordCustomerRoleMapping> _mappingRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;
        private readonly IWorkContext _workContext;

        public PermissionService(IRepository<PermissionRecord> permissionRepository, IRepository<PermissionRecordCustomerRoleMapping> mappingRepository,
            IRepository<CustomerRole> roleRepository, IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository, IWorkContext workContext)
        {
            _permissionRepository = permissionRepository;
            _mappingRepository = mappingRepository;
            _roleRepository = roleRepository;
            _customerRoleMappingRepository = customerRoleMappingRepository;
            _workContext = workContext;
        }

        public async Task<bool> AuthorizeAsync(PermissionRecord permission) =>
            await AuthorizeAsync(permission, await _workContext.GetCurrentCustomerAsync());

        public Task<bool> AuthorizeAsync(PermissionRecord permission, Customer customer) =>
            AuthorizeAsync(permission?.SystemName, customer);

        public async Task<bool> AuthorizeAsync(string permissionRecordSystemName) =>
            await AuthorizeAsync(permissionRecordSystemName, await _workContext.GetCurrentCustomerAsync());

        public Task<bool> AuthorizeAsync(string permissionRecordSystemName, Customer customer)
        {
            if (string.IsNullOrEmpty(permissionRecordSystemName) || customer is null)
                return Task.FromResult(false);

            var roleIds = _customerRoleMappingRepository.Table.Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToList();
            var activeRoleIds = _roleRepository.Table.Where(r => r.Active && roleIds.Contains(r.Id)).Select(r => r.Id).ToList();
            var permissionIds = _permissionRepository.Table.Where(p => p.SystemName == permissionRecordSystemName).Select(p => p.Id).ToList();

            return Task.FromResult(_mappingRepository.Table.Any(m => permissionIds.Contains(m.PermissionRecordId) && activeRoleIds.Contains(m.CustomerRoleId)));
        }

        public async Task InstallPermissionsAsync(IPermissionProvider permissionProvider)
        {
            var defaults = permissionProvider.GetDefaultPermissions();
            foreach (var permission in permissionProvider.GetPermissions())
            {
                // A record that already exists still gets its default role mappings here, while
                // nopCommerce skips permissions that are already installed.
                var record = _permissionRepository.Table.FirstOrDefault(p => p.SystemName == permission.SystemName);
                if (record is null)
                {
                    record = new PermissionRecord { Name = permission.Name, SystemName = permission.SystemName, Category = permission.Category };
                    await _permissionRepository.InsertAsync(record);
                }

                foreach (var (roleSystemName, _) in defaults.Where(d => d.permissions.Any(p => p.SystemName == permission.SystemName)))
                {
                    // A default role that does not exist is skipped here, whereas nopCommerce
                    // creates it as an active role before mapping it.
                    var role = _roleRepository.Table.FirstOrDefault(r => r.SystemName == roleSystemName);
                    if (role is not null && !_mappingRepository.Table.Any(m => m.PermissionRecordId == record.Id && m.CustomerRoleId == role.Id))
                        await _mappingRepository.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = record.Id, CustomerRoleId = role.Id });
                }
            }
        }

        public async Task UninstallPermissionsAsync(IPermissionProvider permissionProvider)
        {
            foreach (var permission in permissionProvider.GetPermissions())
            {
                var record = _permissionRepository.Table.FirstOrDefault(p => p.SystemName == permission.SystemName);
                if (record is null)
                    continue;

                await _mappingRepository.DeleteAsync(_mappingRepository.Table.Where(m => m.PermissionRecordId == record.Id).ToList());
                await _permissionRepository.DeleteAsync(record);
            }
        }
    }
}
