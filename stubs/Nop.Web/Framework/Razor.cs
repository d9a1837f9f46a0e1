// Stand-in for the host (nopCommerce): razor page base with T(key), and the widget zone view component. Not the real host.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.Razor
{
    public abstract class NopRazorPage<TModel> : RazorPage<TModel>
    {
        /// <summary>
        /// Returns a plain string and takes no format arguments; in nopCommerce T is a localizer
        /// that formats the resource with arguments and yields an HTML string.
        /// </summary>
        public string T(string key) =>
            Context.RequestServices.GetRequiredService<ILocalizationService>().GetResourceAsync(key).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Framework.Components
{
    public record WidgetZoneModel(string WidgetZone, object AdditionalData, IList<string> ComponentNames);

    [ViewComponent(Name = "Widget")]
    public class WidgetViewComponent : NopViewComponent
    {
        private readonly IStoreContext _storeContext;
        private readonly IWidgetPluginManager _widgetPluginManager;
        private readonly IWorkContext _workContext;

        public WidgetViewComponent(IStoreContext storeContext, IWidgetPluginManager widgetPluginManager, IWorkContext workContext)
        {
            _storeContext = storeContext;
            _widgetPluginManager = widgetPluginManager;
            _workContext = workContext;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
        {
            var plugins = await _widgetPluginManager.LoadActivePluginsAsync(await _workContext.GetCurrentCustomerAsync(),
                (await _storeContext.GetCurrentStoreAsync()).Id, widgetZone);
            var names = plugins.Select(p => p.GetWidgetViewComponentName(widgetZone)).Where(n => !string.IsNullOrEmpty(n)).ToList();
            return View("~/Views/Shared/Components/Widget/Default.cshtml", new WidgetZoneModel(widgetZone, additionalData, names));
        }
    }
}
