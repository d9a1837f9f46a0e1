// Stand-in for the host (nopCommerce): base controllers, the admin-area access filter and the view component base. Not the real host.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        public static readonly JsonSerializerSettings JsonSettings = new() { ContractResolver = new DefaultContractResolver() };

        public override JsonResult Json(object data) => new(data, JsonSettings);

        protected virtual async Task<string> RenderPartialViewToStringAsync(string viewName, object model)
        {
            var engine = HttpContext.RequestServices.GetRequiredService<ICompositeViewEngine>();
            viewName ??= ControllerContext.ActionDescriptor.ActionName;
            var found = viewName.EndsWith(".cshtml") ? engine.GetView(null, viewName, false) : engine.FindView(ControllerContext, viewName, false);
            if (!found.Success)
                throw new InvalidOperationException($"View {viewName} not found: {string.Join("; ", found.SearchedLocations ?? [])}");
            ViewData.Model = model;
            await using var writer = new StringWriter();
            var context = new ViewContext(ControllerContext, found.View, ViewData, TempData, writer, new HtmlHelperOptions());
            await found.View.RenderAsync(context);
            return writer.ToString();
        }

        protected virtual async Task<string> RenderViewComponentToStringAsync(string componentName, object arguments = null)
        {
            var helper = HttpContext.RequestServices.GetRequiredService<IViewComponentHelper>();
            await using var writer = new StringWriter();
            var context = new ViewContext(ControllerContext, NullView.Instance, ViewData, TempData, writer, new HtmlHelperOptions());
            ((IViewContextAware)helper).Contextualize(context);
            var content = await helper.InvokeAsync(componentName, arguments);
            content.WriteTo(writer, System.Text.Encodings.Web.HtmlEncoder.Default);
            return writer.ToString();
        }

        protected virtual IActionResult AccessDeniedView() =>
            RedirectToAction("AccessDenied", "Security", new { area = "Admin", pageUrl = Request.Path + Request.QueryString });

        protected async Task<IActionResult> AccessDeniedDataTablesJson()
        {
            var text = await HttpContext.RequestServices.GetRequiredService<ILocalizationService>().GetResourceAsync("Admin.AccessDenied.Description");
            return Json(new { error = text });
        }

        private sealed class NullView : IView
        {
            public static readonly NullView Instance = new();
            public string Path => string.Empty;
            public Task RenderAsync(ViewContext context) => Task.CompletedTask;
        }
    }

    public class AdminAccessFilter : IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var services = context.HttpContext.RequestServices;
            var customer = await services.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
            if (!await services.GetRequiredService<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel, customer))
                context.Result = new RedirectResult("/login?returnUrl=" + Uri.EscapeDataString(context.HttpContext.Request.Path + context.HttpContext.Request.QueryString));
        }
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// Only the admin-panel permission is checked here; nopCommerce's admin base controller also
    /// carries filters such as the IP-address and vendor checks.
    /// </summary>
    [Area("Admin")]
    [TypeFilter(typeof(Nop.Web.Framework.Controllers.AdminAccessFilter))]
    public abstract class BaseAdminController : Nop.Web.Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Nop.Web.Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}
