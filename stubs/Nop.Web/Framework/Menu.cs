// Stand-in for the host (nopCommerce): admin menu node, menu plug-in interface, widget zone names, route provider. Not the real host.
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; } = new();
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; } = true;
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
    }

    public interface IAdminMenuPlugin : Nop.Services.Plugins.IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public const string CustomerDetailsButtons = "admin_customer_details_buttons";
        public const string OrderListButtons = "admin_order_list_buttons";
    }

    public static class PublicWidgetZones
    {
        public const string HeadHtmlTag = "head_html_tag";
        public const string BodyStartHtmlTagAfter = "body_start_html_tag_after";
        public const string BodyEndHtmlTagBefore = "body_end_html_tag_before";
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

        int Priority { get; }
    }

    public abstract class BaseRouteProvider
    {
        /// <summary>
        /// Always empty here; nopCommerce returns a language route segment when SEO-friendly URLs
        /// for languages are enabled.
        /// </summary>
        protected string GetLanguageRoutePattern() => string.Empty;
    }
}
