using MelveVo.Plugin.Misc.PhoneAndManualOrders.Filters;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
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
            services.Configure<MvcOptions>(options => options.Filters.Add<PhoneOrderPaymentContextFilter>(int.MaxValue - 100));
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
