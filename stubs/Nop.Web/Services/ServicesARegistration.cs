// Stand-in for the host (nopCommerce): registers the customer, common, localization, security, store, directory, helper, logging, message, plug-in and widget services. Not the real host.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using ILogger = Nop.Services.Logging.ILogger;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace Nop.Services
{
    public static class ServicesARegistration
    {
        public static void Register(IServiceCollection services)
        {
            services.AddScoped<ICustomerService, CustomerService>();
            services.AddScoped<ICustomerRegistrationService, CustomerRegistrationService>();
            services.AddScoped<IGenericAttributeService, GenericAttributeService>();
            services.AddScoped<IAddressService, AddressService>();
            services.AddScoped<IAddressAttributeParser, AddressAttributeParser>();
            services.AddScoped<IPdfService, PdfService>();
            services.AddScoped<ILocalizationService, LocalizationService>();
            services.AddScoped<ILanguageService, LanguageService>();
            services.AddScoped<IPermissionService, PermissionService>();
            services.AddScoped<IEncryptionService, EncryptionService>();
            services.AddScoped<IStoreService, StoreService>();
            services.AddScoped<IStoreMappingService, StoreMappingService>();
            services.AddScoped<ICurrencyService, CurrencyService>();
            services.AddScoped<ICountryService, CountryService>();
            services.AddScoped<IStateProvinceService, StateProvinceService>();
            services.AddScoped<IDateTimeHelper, DateTimeHelper>();
            services.AddScoped<ILogger, Logger>();
            services.AddScoped<ICustomerActivityService, CustomerActivityService>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<IMessageTemplateService, MessageTemplateService>();
            services.AddScoped<IEmailAccountService, EmailAccountService>();
            services.AddScoped<IQueuedEmailService, QueuedEmailService>();
            services.AddScoped<IMessageTokenProvider, MessageTokenProvider>();
            services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
            services.AddScoped<IWidgetPluginManager, WidgetPluginManager>();
        }
    }
}
