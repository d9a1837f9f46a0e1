// Stand-in for the host (nopCommerce): the public pages (home, sign-in stand-in, cart with its checkout, order details). Not the real host.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Payments.Offline;
using Nop.Services.Shipping;
using Nop.Web.Models.ShoppingCart;

namespace Nop.Web.Controllers
{
    public class HomeController : BasePublicController
    {
        public IActionResult Index() => View();
    }

    public class CustomerController : BasePublicController
    {
        private readonly ICustomerService _customerService;
        private readonly IWorkContext _workContext;

        public CustomerController(ICustomerService customerService, IWorkContext workContext)
        {
            _customerService = customerService;
            _workContext = workContext;
        }

        /// <summary>
        /// Signs in by e-mail alone, checking only that the customer exists and is active, unlike
        /// nopCommerce, whose Login takes a model with a password and validates it through the
        /// customer registration service.
        /// </summary>
        public async Task<IActionResult> Login(string email, string returnUrl)
        {
            if (string.IsNullOrEmpty(email))
                return View(model: returnUrl);
            var customer = await _customerService.GetCustomerByEmailAsync(email);
            if (customer == null || !customer.Active)
            {
                ViewBag.Error = "No active customer with this e-mail.";
                return View(model: returnUrl);
            }
            await _workContext.SetCurrentCustomerAsync(customer);
            return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : RedirectToRoute("Homepage");
        }

        public async Task<IActionResult> Logout()
        {
            await _workContext.SetCurrentCustomerAsync(null);
            return RedirectToRoute("Homepage");
        }
    }

    public class ShoppingCartController : BasePublicController
    {
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IShippingService _shippingService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;

        public ShoppingCartController(ICustomerService customerService, IGenericAttributeService genericAttributeService,
            IOrderProcessingService orderProcessingService, IShippingService shippingService, IShoppingCartService shoppingCartService,
            IStoreContext storeContext, IWorkContext workContext)
        {
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _orderProcessingService = orderProcessingService;
            _shippingService = shippingService;
            _shoppingCartService = shoppingCartService;
            _storeContext = storeContext;
            _workContext = workContext;
        }

        private async Task<CartPageModel> PrepareModelAsync()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
            var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId);
            var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
            var options = cart.Any() && shippingAddress != null && await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart)
                ? (await _shippingService.GetShippingOptionsAsync(cart, shippingAddress, customer, storeId: storeId)).ShippingOptions
                : new List<ShippingOption>();
            var selected = await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, storeId);
            return new CartPageModel(cart, await _customerService.GetCustomerBillingAddressAsync(customer), shippingAddress, options, selected?.Name);
        }

        public async Task<IActionResult> Cart() => View(await PrepareModelAsync());

        /// <summary>
        /// Places the order straight from the cart with the check/money-order method, unlike
        /// nopCommerce, where checkout runs through the separate CheckoutController steps.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Confirm(string shippingOption)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
            if ((await PrepareModelAsync()).ShippingOptions.FirstOrDefault(o => o.Name == shippingOption) is { } option)
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, option, storeId);
            var result = await _orderProcessingService.PlaceOrderAsync(new ProcessPaymentRequest
            {
                StoreId = storeId,
                CustomerId = customer.Id,
                OrderGuid = Guid.NewGuid(),
                OrderGuidGeneratedOnUtc = DateTime.UtcNow,
                PaymentMethodSystemName = CheckMoneyOrderPaymentMethod.SystemName
            });
            if (result.Success)
                return RedirectToRoute("OrderDetails", new { orderId = result.PlacedOrder.Id });
            ViewBag.Errors = result.Errors;
            return View(nameof(Cart), await PrepareModelAsync());
        }
    }

    public class OrderController : BasePublicController
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IWorkContext _workContext;

        public OrderController(IRepository<Order> orderRepository, IWorkContext workContext)
        {
            _orderRepository = orderRepository;
            _workContext = workContext;
        }

        public async Task<IActionResult> Details(int orderId)
        {
            var order = await _orderRepository.GetByIdAsync(orderId);
            if (order == null || order.Deleted || order.CustomerId != (await _workContext.GetCurrentCustomerAsync()).Id)
                return Challenge();
            return View(order);
        }
    }
}

namespace Nop.Web.Models.ShoppingCart
{
    public record CartPageModel(IList<ShoppingCartItem> Items, Address BillingAddress, Address ShippingAddress,
        IList<ShippingOption> ShippingOptions, string SelectedShippingOption);
}
