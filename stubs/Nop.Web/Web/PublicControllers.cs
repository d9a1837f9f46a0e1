// Stand-in for the host (nopCommerce): the public pages (home, sign-in stand-in, cart with its checkout, order details). Not the real host.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Payments.Offline;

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
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;

        public ShoppingCartController(IOrderProcessingService orderProcessingService, IShoppingCartService shoppingCartService,
            IStoreContext storeContext, IWorkContext workContext)
        {
            _orderProcessingService = orderProcessingService;
            _shoppingCartService = shoppingCartService;
            _storeContext = storeContext;
            _workContext = workContext;
        }

        private async Task<IList<ShoppingCartItem>> GetCartAsync() =>
            await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart,
                (await _storeContext.GetCurrentStoreAsync()).Id);

        public async Task<IActionResult> Cart() => View(await GetCartAsync());

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Confirm()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var result = await _orderProcessingService.PlaceOrderAsync(new ProcessPaymentRequest
            {
                StoreId = (await _storeContext.GetCurrentStoreAsync()).Id,
                CustomerId = customer.Id,
                OrderGuid = Guid.NewGuid(),
                OrderGuidGeneratedOnUtc = DateTime.UtcNow,
                PaymentMethodSystemName = CheckMoneyOrderPaymentMethod.SystemName
            });
            if (result.Success)
                return RedirectToRoute("OrderDetails", new { orderId = result.PlacedOrder.Id });
            ViewBag.Errors = result.Errors;
            return View(nameof(Cart), await GetCartAsync());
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
