/*
 * Integrates phone and manual order entry into the admin side of the store. It adds admin menu
 * entries, registers a widget for two admin button zones, and sets up or tears down the plugin's
 * settings, permissions, locale resources and payment-link message template. ManageSiteMapAsync
 * edits the admin site map tree. It adds the order entries only when the plugin is enabled and the
 * user may create orders, and adds the settings entry only for users who may manage settings.
 * InstallAsync, UninstallAsync and UpdateAsync share the stored PhoneAndManualOrdersSettings and
 * the widget settings. UpdateAsync migrates older stored data by comparing the settings' Version
 * number with PluginLog.ReleaseVersion.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Logger;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Security;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public class PhoneAndManualOrdersPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Fields

        /// <summary>
        /// Used only to get the store location that prefixes the configuration page path.
        /// </summary>
        private readonly IWebHelper _webHelper;

        #endregion

        #region Ctor

        public PhoneAndManualOrdersPlugin(IWebHelper webHelper)
        {
            _webHelper = webHelper;
        }

        #endregion


        #region Utilities

        /// <summary>
        /// The configuration path is appended directly to the current store location, so the URL
        /// follows the store's base address.
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return $"{_webHelper.GetStoreLocation()}{PhoneAndManualOrdersDefaults.ConfigurationPagePath}";
        }

        /// <summary>
        /// Depth-first search below item. At each level the children are checked in order, and each
        /// one is searched through before the next sibling is tried. When a child has the given
        /// system name, the new node is inserted right after it and item, the parent of that match,
        /// is made visible. Returns true after the first insertion, so only the first match in this
        /// order gets the node. Returns false when nothing matches.
        /// </summary>
        private static bool InsertSubItem(SiteMapNode item, string parentSystemName, SiteMapNode child)
        {
            for (var i = 0; i < item.ChildNodes.Count; i++)
            {
                var node = item.ChildNodes[i];
                if (node.SystemName == parentSystemName)
                {
                    // For example, a match at index 2 puts child at index 3 and shifts the later
                    // siblings down by one.
                    item.ChildNodes.Insert(i+1, child);
                    item.Visible = true;
                    return true;
                }

                if (InsertSubItem(node, parentSystemName, child))
                    return true;
            }
            return false;
        }
        #endregion

        #region Methods
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            var settings = EngineContext.Current.Resolve<PhoneAndManualOrdersSettings>();
            // The Enabled check comes first, so a disabled plugin skips the permission query and
            // adds no order entries.
            var hasEditOrders = settings.Enabled && await permissionService.AuthorizeAsync(PhoneAndManualOrdersPermissionProvider.CreateOrders);
            if (hasEditOrders)
            {
                var createOrderNode = new SiteMapNode
                {
                    Title = await localizationService.GetResourceAsync(PhoneAndManualOrdersDefaults.Menu.CreateUpdateText),
                    ControllerName = "",
                    ActionName = "",
                    Url = PhoneAndManualOrdersDefaults.CreateUpdateMenuPath,
                    Visible = true,
                    RouteValues = new RouteValueDictionary {{"area", null}},
                    SystemName = PhoneAndManualOrdersDefaults.Menu.CreateUpdateSystemName,
                    IconClass = PhoneAndManualOrdersDefaults.Menu.CreateUpdateIcon
                };
                var ordersSubItem = new SiteMapNode
                {
                    Title = await localizationService.GetResourceAsync(PhoneAndManualOrdersDefaults.Menu.OrderListRootText),
                    ControllerName = "",
                    ActionName = "",
                    Url = PhoneAndManualOrdersDefaults.OrderListMenuPath,
                    Visible = true,
                    RouteValues = new RouteValueDictionary {{"area", null}},
                    SystemName = PhoneAndManualOrdersDefaults.Menu.OrderListSystemName,
                    IconClass = PhoneAndManualOrdersDefaults.Menu.CreateUpdateIcon
                };

                // On success the list node is inserted right after the new create node, giving the
                // order Orders, create, list. If no node named Orders exists, both nodes are
                // appended to the root's own children in that same order.
                if (InsertSubItem(rootNode, "Orders", createOrderNode))
                {
                    InsertSubItem(rootNode, createOrderNode.SystemName, ordersSubItem);
                }
                else
                {
                    rootNode.ChildNodes.Add(createOrderNode);
                    rootNode.ChildNodes.Add(ordersSubItem);
                }
            }

            // Users without the settings permission stop here, so they can still get the order
            // entries above but never the settings entry.
            if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return;

            // Only the root's direct children are searched. When no node has this system name, a
            // grouping node is created and appended to the root.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Third party plugins");
            if (companyNode is null)
            {
                companyNode = new SiteMapNode
                {
                    Title = "Fox NetSoft",
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary { { "area", null } },
                    SystemName = "Fox NetSoft",
                    IconClass = "fa-microchip"
                };
                rootNode.ChildNodes.Add(companyNode);
            }

            var menuItem = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync(PhoneAndManualOrdersDefaults.Menu.PluginSettingsText),
                ControllerName = "",
                ActionName = "",
                Url = PhoneAndManualOrdersDefaults.MenuConfigurationPath,
                Visible = true,
                RouteValues = new RouteValueDictionary {{"area", null}},
                SystemName = PhoneAndManualOrdersDefaults.Menu.PluginSettingsSystemName,
                IconClass = PhoneAndManualOrdersDefaults.Menu.CreateUpdateIcon
            };

            companyNode.ChildNodes.Add(menuItem);
            // ChildNodes is replaced by a new list sorted by Title, so the settings entry ends up
            // in alphabetical position among the group's entries.
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        }
        public bool HideInWidgetList => true;

        /// <summary>
        /// The widget appears only in the customer details buttons zone and the order list buttons
        /// zone.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string>
            {
                AdminWidgetZones.CustomerDetailsButtons,
                AdminWidgetZones.OrderListButtons
            });
        }

        /// <summary>
        /// Both zones render the same view component; widgetZone is not consulted.
        /// </summary>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            return PhoneAndManualOrdersDefaults.EditOrderWidgetViewComponentName;
        }

        /// <summary>
        /// Locale resources are installed first. Default settings are then saved, permissions
        /// installed, the widget activated and the payment-link template ensured, and only after
        /// all of that is the base install called.
        /// </summary>
        public override async Task InstallAsync()
        {
            await InstallLocaleResources.InstallAsync();

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // The defaults enable the plugin and all override options, keep payment links for 72
            // hours, keep drafts for 14 days and show 15 quick-search results. Version is stored
            // as the current release, so UpdateAsync finds nothing to migrate straight after
            // install.
            await settingService.SaveSettingAsync(
                new PhoneAndManualOrdersSettings
                {
                    Enabled = true,
                    SerialNumber = "",
                    showDebugInfo = false,
                    Version = PluginLog.ReleaseVersion,
                    GoogleMapsApiKey = "",
                    GoogleMapsCountryRestriction = "",
                    DefaultCountryId = 0,

                    AllowPriceOverride = true,
                    AllowShippingRateOverride = true,
                    AllowCustomShippingOption = true,
                    AllowMarkAsPaid = true,
                    AllowPayByAdmin = true,
                    AllowChangeOrderDate = true,

                    PaymentLinkLifetimeHours = 72,
                    PaymentLinkRequireLogin = false,


                    DraftLifetimeDays = 14,
                    SendWelcomeMessageToNewCustomer = false,
                    QuickSearchResults = 15,

                    ShowProductPictures = true
                });

            //permissions
            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            await permissionService.InstallPermissionsAsync(new PhoneAndManualOrdersPermissionProvider());

            //widget
            var widgetSettings = await settingService.LoadSettingAsync<WidgetSettings>();
            // The name is added only when missing, so a repeat install neither duplicates it nor
            // resaves the widget settings.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            // Templates are looked up by name with store id 0 and the first match is reused. A new
            // one, sending through the default email account, is inserted only when none exists.
            var messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplatePaymentLink.SystemName, 0))
                .FirstOrDefault();
            if (messageTemplate is null)
            {
                messageTemplate = new Nop.Core.Domain.Messages.MessageTemplate()
                {
                    Name = MessageTemplatePaymentLink.SystemName,
                    IsActive = true,
                    LimitedToStores = false,
                    Subject = MessageTemplatePaymentLink.Subject,
                    Body = MessageTemplatePaymentLink.Body,
                    EmailAccountId = emailAccountSettings.DefaultEmailAccountId,
                };
                await messageTemplateService.InsertMessageTemplateAsync(messageTemplate);
            }
        

            await base.InstallAsync();
        }

        /// <summary>
        /// Reverses InstallAsync. It removes locale resources, deactivates the widget, deletes
        /// every payment-link template found by name, uninstalls the permissions and deletes the
        /// settings, then calls the base uninstall.
        /// </summary>
        public override async Task UninstallAsync()
        {
            await InstallLocaleResources.UnInstallAsync(PluginDescriptor.SystemName);
            // The permission's localized names sit under the permission resource prefix rather
            // than the plugin's system name, so they are removed separately.
            await InstallLocaleResources.UnInstallAsync(NopLocalizationDefaults.PermissionLocaleStringResourcesPrefix + PhoneAndManualOrdersPermissionProvider.CreateOrders.SystemName);

            var settingService = EngineContext.Current.Resolve<ISettingService>();

            //widget
            var widgetSettings = await settingService.LoadSettingAsync<WidgetSettings>();
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            var messageTemplates = await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplatePaymentLink.SystemName, 0);

            // Every template returned for the name is deleted, not just the first one as in
            // InstallAsync.
            foreach (var messageTemplate in messageTemplates)
                await messageTemplateService.DeleteMessageTemplateAsync(messageTemplate);

            //permissions
            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            await permissionService.UninstallPermissionsAsync(new PhoneAndManualOrdersPermissionProvider());

            //settings
            await settingService.DeleteSettingAsync<PhoneAndManualOrdersSettings>();

            await base.UninstallAsync();
        }

        /// <summary>
        /// currentVersion and targetVersion are not used; the migration is driven by the Version
        /// stored in settings. For example, a stored 100 below the release number turns
        /// AllowChangeOrderDate on, sets Version to the release, saves, and updates locale
        /// resources. A stored 101 or above skips the flag change. A stored version already at the
        /// release writes nothing.
        /// </summary>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var settings = EngineContext.Current.Resolve<PhoneAndManualOrdersSettings>();

      
            if (settings.Version < PluginLog.ReleaseVersion)
            {
                if (settings.Version < 101)
                {
                    settings.AllowChangeOrderDate = true;
                }

                settings.Version = PluginLog.ReleaseVersion;
                await settingService.SaveSettingAsync(settings);
                await InstallLocaleResources.UpdateAsync();
            }
        }

        #endregion
    }
}
