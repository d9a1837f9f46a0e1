/*
 * Declares the plugin's permissions so the platform can register them. AllConfigs builds a new
 * list on each read holding one config, named after the ManageOrders type, which is granted by
 * default to the administrators role.
 */
using Nop.Core.Domain.Customers;
using Nop.Services.Security;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Security
{
    /// <summary>
    /// Plugin permission config manager class
    /// </summary>
    public class PluginPermissionConfigManager : IPermissionConfigManager
    {
        #region Properties

        /// <summary>
        /// Get all permission configs
        /// </summary>
        public IList<PermissionConfig> AllConfigs
        {
            get
            {
                return new List<PermissionConfig> {
                    new PermissionConfig(nameof(ManageOrders), "Managing Manual Orders", "Managing Manual Orders", new[] { NopCustomerDefaults.AdministratorsRoleName })
                };
            }
        }

        #endregion
    }
}
