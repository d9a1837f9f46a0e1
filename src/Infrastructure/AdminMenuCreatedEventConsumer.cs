/*
 * Adds this plugin's entries to the admin menu when the admin-menu-created event is raised. If the
 * plugin settings are enabled, it builds a create-order item and a search-order item and places
 * them after the node named "MelveVo.CreateOrder", or appends both to the root when that node is
 * absent. Then, only for users who pass a permission check, it finds or creates a parent node,
 * adds a category item to it and re-sorts that node's children by title. The settings,
 * localization and permission services all come in through the constructor.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Infrastructure
{
    /// <summary>
    /// Represents the event consumer on admin menu created event
    /// </summary>
    public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Only the Enabled flag is read, and it decides whether the two order menu items are
        /// added.
        /// </summary>
        private readonly PhoneAndManualOrdersSettings _pmosSettings;

        #endregion

        #region Ctor

        public AdminMenuCreatedEventConsumer(ILocalizationService localizationService,
            IPermissionService permissionService,
            PhoneAndManualOrdersSettings pluginSettings)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _pmosSettings = pluginSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handle event
        /// </summary>
        /// <param name="eventMessage">Event</param>
        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            // A null root means there is no menu tree to extend, so the handler returns without
            // changes.
            if (eventMessage.RootMenuItem == null)
                return;

            var rootMenuItem = eventMessage.RootMenuItem;

            if (_pmosSettings.Enabled)
            {
                var createOrderMenuItem = new AdminMenuItem
                {
                    Title = await _localizationService.GetResourceAsync("MelveVo.CreateOrder.Manual.Create"),
                    Url = "Admin/MelveVoPMOS/AddNewManualOrder",
                    Visible = true,
                    SystemName = "c1",
                    IconClass = "far fa-dot-circle",
                    PermissionNames = new List<string> { StandardPermission.Customers.CUSTOMERS }
                };

                var searchOrderMenuItem = new AdminMenuItem
                {
                    Title = await _localizationService.GetResourceAsync("MelveVo.Orders.Manual.Search"),
                    Url = "Admin/MelveVoPMOS/SearchOrderManual",
                    Visible = true,
                    SystemName = "c2",
                    IconClass = "far fa-dot-circle",
                    PermissionNames = new List<string> { StandardPermission.Customers.CUSTOMERS }
                };

                // The search item is inserted after the create item by its system name "c1", so
                // this only works once the create item is already in the tree. If the
                // "MelveVo.CreateOrder" anchor is not found, both items are appended to the end of
                // the root's children instead.
                if (rootMenuItem.InsertAfter("MelveVo.CreateOrder", createOrderMenuItem))
                    rootMenuItem.InsertAfter(createOrderMenuItem.SystemName, searchOrderMenuItem);
                else
                {
                    //or add as a submenu
                    rootMenuItem.ChildNodes.Add(createOrderMenuItem);
                    rootMenuItem.ChildNodes.Add(searchOrderMenuItem);
                }
            }

            // Users without this permission get no category entry. The order items above are added
            // regardless of this check and are limited only by their own PermissionNames.
            if (!await _permissionService.AuthorizeAsync(ManageOrders.POMO_MANAGEORDER))
                return;

            // An existing "Company" child of the root is reused. Otherwise a new top-level node is
            // created and appended to the root.
            var companyNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Company");

            if (companyNode == null)
            {
                companyNode = new AdminMenuItem
                {
                    Visible = true,
                    SystemName = "Intranet",
                    Title = "Intranet",
                    IconClass = "fa-list"
                };

                rootMenuItem.ChildNodes.Add(companyNode);
            }

            var shippingNode = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("MelveVo.HQ.Intranet.Category"),
                Url = "Admin/MelveVoPMOS/Category",
                Visible = true,
                SystemName = "CategoryIntranet",
                IconClass = "far fa-dot-circle"
            };

            // The children are sorted by title after this add, so the new item lands in
            // alphabetical order among its siblings rather than last, and the list is replaced
            // with a new sorted one.
            companyNode.ChildNodes.Add(shippingNode);

            //sort nested menu items
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        }

        #endregion

    }
}
