/*
 * Registers the plugin's services with the nopCommerce dependency container: a global MVC filter,
 * scoped phone-order services, a logger, and a store context that takes the place of
 * IStoreContext. Configure adds nothing to the request pipeline, and Order sets where this startup
 * runs among the INopStartup implementations.
 */
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Factories;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Logger;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Infrastructure
{
    /// <summary>
    /// Plugin MVC startup
    /// </summary>
    public class PluginMvcStartup : INopStartup
    {
        /// <summary>
        /// Configures services
        /// </summary>
        /// <param name="services">Services</param>
        /// <param name="configuration">Configuration</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // The filter applies to every MVC action, and the high order value makes it run after
            // lower-ordered filters in each stage.
            services.Configure<MvcOptions>(options => options.Filters.Add<PhoneOrderPaymentContextFilter>(int.MaxValue - 100));
            services.AddScoped<IPhoneOrderService, PhoneOrderService>();
            services.AddScoped<IPhoneOrderProcessingService, PhoneOrderProcessingService>();
            services.AddScoped<IPhoneOrderModelFactory, PhoneOrderModelFactory>();
            services.AddScoped<ICustomerContextSwitcher, CustomerContextSwitcher>();
            services.AddScoped<TestDataPlugin>();
            // The logger is built per scope, so the showDebugInfo setting is read whenever a new
            // scope resolves it.
            services.AddScoped(sp => new ZENDATRALogger(sp.GetRequiredService<PhoneAndManualOrdersSettings>().showDebugInfo));
            // The container resolves the last registration for a service type, so this replaces
            // any earlier IStoreContext registration.
            services.AddScoped<IStoreContext, PhoneOrderStoreContext>();
        }

        /// <summary>
        /// Configures request pipeline
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        { }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 11;
    }
}
