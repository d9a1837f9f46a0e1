// Stand-in for the host (nopCommerce): the admin pages the stand-in serves (customers, orders, plug-ins, warnings, e-mails, access denied) and the admin menu. Not the real host.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Menu;
using Nop.Web.Infrastructure;

namespace Nop.Web.Areas.Admin.Controllers
{
    public class HomeController : BaseAdminController
    {
        public IActionResult Index() => View();
    }

    /// <summary>
    /// Unlike the host, whose admin controllers check the signed-in user's permission for each
    /// page, the controllers of this stub, here and below, make no permission check.
    /// </summary>
    public class CustomerController : BaseAdminController
    {
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;

        public CustomerController(ICustomerService customerService, IGenericAttributeService genericAttributeService)
        {
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
        }

        private async Task<CustomerModel> PrepareModelAsync(Customer customer) => new()
        {
            Id = customer.Id,
            Email = customer.Email,
            FullName = await _customerService.GetCustomerFullNameAsync(customer),
            Company = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CompanyAttribute),
            Phone = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.PhoneAttribute),
            CustomerRoleNames = string.Join(", ", (await _customerService.GetCustomerRolesAsync(customer)).Select(r => r.Name)),
            Active = customer.Active,
            CreatedOn = customer.CreatedOnUtc
        };

        public async Task<IActionResult> List(string email)
        {
            var models = new List<CustomerModel>();
            foreach (var customer in (await _customerService.GetAllCustomersAsync(email)).Where(c => !string.IsNullOrEmpty(c.Email)))
                models.Add(await PrepareModelAsync(customer));
            return View(models);
        }

        public async Task<IActionResult> Edit(int id)
        {
            var customer = await _customerService.GetCustomerByIdAsync(id);
            if (customer == null || customer.Deleted)
                return RedirectToAction(nameof(List));
            return View(await PrepareModelAsync(customer));
        }
    }

    public class OrderController : BaseAdminController
    {
        private readonly IRepository<Order> _orderRepository;

        public OrderController(IRepository<Order> orderRepository) => _orderRepository = orderRepository;

        public async Task<IActionResult> List() =>
            View(await _orderRepository.GetAllAsync(q => q.Where(o => !o.Deleted).OrderByDescending(o => o.Id)));

        public async Task<IActionResult> Edit(int id)
        {
            var order = await _orderRepository.GetByIdAsync(id);
            if (order == null || order.Deleted)
                return RedirectToAction(nameof(List));
            return View(order);
        }
    }

    public class PluginController : BaseAdminController
    {
        public IActionResult List() => View(PluginRegistry.Plugins);

        private PluginDescriptor Find(string systemName) => PluginRegistry.Plugins.FirstOrDefault(p => p.SystemName == systemName);

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Install(string systemName)
        {
            if (Find(systemName) is { Installed: false } descriptor)
                await PluginHost.InstallAsync(descriptor, HttpContext.RequestServices);
            return RedirectToAction(nameof(List));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Uninstall(string systemName)
        {
            if (Find(systemName) is { Installed: true } descriptor)
                await PluginHost.UninstallAsync(descriptor, HttpContext.RequestServices);
            return RedirectToAction(nameof(List));
        }
    }

    public class CommonController : BaseAdminController
    {
        private readonly IEventPublisher _eventPublisher;

        public CommonController(IEventPublisher eventPublisher) => _eventPublisher = eventPublisher;

        /// <summary>
        /// The host's warnings page runs its own checks and adds their warnings before it publishes
        /// this event. In this stub the list holds only what event consumers add to it.
        /// </summary>
        public async Task<IActionResult> Warnings()
        {
            var warnings = new SystemWarningCreatedEvent();
            await _eventPublisher.PublishAsync(warnings);
            return View(warnings.SystemWarnings);
        }
    }

    public class QueuedEmailController : BaseAdminController
    {
        private readonly IRepository<QueuedEmail> _queuedEmailRepository;

        public QueuedEmailController(IRepository<QueuedEmail> queuedEmailRepository) => _queuedEmailRepository = queuedEmailRepository;

        public async Task<IActionResult> List() => View(await _queuedEmailRepository.GetAllAsync(q => q.OrderByDescending(e => e.Id)));
    }

    public class SecurityController : BaseAdminController
    {
        public IActionResult AccessDenied(string pageUrl) => View(model: pageUrl);
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure
{
    public static class AdminMenu
    {
        public static async Task<SiteMapNode> BuildAsync(IServiceProvider services)
        {
            var root = new SiteMapNode { SystemName = "Home", Title = "Dashboard", Url = "/Admin" };
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Orders", Title = "Orders", Url = "/Admin/Order/List" });
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Customers", Title = "Customers", Url = "/Admin/Customer/List" });
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Third party plugins", Title = "Third party plugins" });
            root.ChildNodes.Add(new SiteMapNode
            {
                SystemName = "Configuration",
                Title = "Configuration",
                ChildNodes =
                {
                    new SiteMapNode { SystemName = "Local plugins", Title = "Plugins", Url = "/Admin/Plugin/List" },
                    new SiteMapNode { SystemName = "Warnings", Title = "System warnings", Url = "/Admin/Common/Warnings" },
                    new SiteMapNode { SystemName = "Message queue", Title = "Message queue", Url = "/Admin/QueuedEmail/List" }
                }
            });
            foreach (var descriptor in PluginRegistry.Plugins.Where(d => d.Installed && typeof(IAdminMenuPlugin).IsAssignableFrom(d.PluginType)))
                await ((IAdminMenuPlugin)descriptor.Instance(services)).ManageSiteMapAsync(root);
            return root;
        }
    }
}
