// Stand-in for the host (nopCommerce): the offline payment method's one public action, which tells the customer it runs for. Not the real host.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Web.Framework.Controllers;

namespace Nop.Services.Payments.Offline
{
    public class PaymentCheckMoneyOrderController : BaseController
    {
        private readonly IWorkContext _workContext;

        public PaymentCheckMoneyOrderController(IWorkContext workContext) => _workContext = workContext;

        public async Task<IActionResult> Customer()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            return Json(new { customer.Id, customer.Email });
        }
    }
}
