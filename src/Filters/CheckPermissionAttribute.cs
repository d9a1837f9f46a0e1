/*
 * Blocks an action method when the current user lacks a named permission. MVC builds the nested
 * filter through dependency injection and passes in the permission name. The filter runs before
 * the action. When the check fails, it sets a result that stops the pipeline. The kind of result
 * depends on the request: a JSON error for AJAX POST, a redirect to the access-denied page for
 * other GET and POST requests, and plain text for any other HTTP method.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters
{
    /// <summary>
    /// Represents filter attribute that checks a permission
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CheckPermissionAttribute : TypeFilterAttribute
    {
        #region Ctor

        /// <summary>
        /// Create instance of the <see cref="CheckPermissionAttribute"/> attribute
        /// </summary>
        public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter))
        {
            // TypeFilterAttribute hands these arguments to the filter's constructor first, so
            // permissionSystemName fills the string parameter. The localization, permission and
            // web helper parameters are resolved from the request's services.
            Arguments = new object[] { permissionSystemName };
        }

        #endregion

        #region Nested filter

        /// <summary>
        /// Represents a filter attribute that checks a permission
        /// </summary>
        private class CheckPermissionFilter : IAsyncAuthorizationFilter
        {
            private readonly ILocalizationService _localizationService;
            private readonly IPermissionService _permissionService;
            private readonly IWebHelper _webHelper;
            private readonly string _permissionSystemName;

            public CheckPermissionFilter(string permissionSystemName, ILocalizationService localizationService, IPermissionService permissionService, IWebHelper webHelper)
            {
                _permissionSystemName = permissionSystemName;
                _localizationService = localizationService;
                _permissionService = permissionService;
                _webHelper = webHelper;
            }

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                ArgumentNullException.ThrowIfNull(context);

                // If the permission is granted, context.Result stays unset and the action runs
                // normally.
                if (!await _permissionService.AuthorizeAsync(_permissionSystemName))
                {
                    var request = context.HttpContext.Request;
                    var errorMessage = await _localizationService.GetResourceAsync("Plugins.MelveVo.PhoneAndManualOrders.Exceptions.NoPermission");
                    // The AJAX POST case must be tested before the plain POST/GET branch, which
                    // would otherwise catch it. The JSON carries the message both as error and
                    // inside errors, with success false.
                    if (HttpMethods.IsPost(request.Method) && _webHelper.IsAjaxRequest(request))
                    {
                        context.Result = new JsonResult(new { error = errorMessage, success = false, errors = new[] { errorMessage } });
                    }
                    else if (HttpMethods.IsPost(request.Method) || HttpMethods.IsGet(request.Method))
                        context.Result = new RedirectToActionResult("AccessDenied", "Security", new { pageUrl = _webHelper.GetRawUrl(request) });
                    else
                        context.Result = new ContentResult { Content = errorMessage, ContentType = MimeTypes.TextPlain };
                }
            }
        }

        #endregion
    }
}
