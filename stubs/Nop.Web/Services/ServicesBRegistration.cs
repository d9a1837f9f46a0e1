// Stand-in for the host (nopCommerce): registration of the catalog, order, shipping, payment, discount, tax and media services. Not the real host.
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Payments.Offline;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Tax;

namespace Nop.Services
{
    public static class ServicesBRegistration
    {
        public static void Register(IServiceCollection services)
        {
            // Only these three settings types are registered here, and they are loaded without a
            // store id; nopCommerce registers every ISettings type it finds and loads each one for
            // the current store.
            foreach (var type in new[] { typeof(CheckMoneyOrderPaymentSettings), typeof(ShippingRateSettings), typeof(StorePickupPointSettings) })
                services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSetting(type));

            services.AddScoped<IProductService, ProductService>();
            services.AddScoped<ICategoryService, CategoryService>();
            services.AddScoped<IProductAttributeService, ProductAttributeService>();
            services.AddScoped<IProductAttributeParser, ProductAttributeParser>();
            services.AddScoped<IProductAttributeFormatter, ProductAttributeFormatter>();
            services.AddScoped<IPriceCalculationService, PriceCalculationService>();
            services.AddScoped<IPriceFormatter, PriceFormatter>();

            services.AddScoped<IShoppingCartService, ShoppingCartService>();
            services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
            services.AddScoped<ICheckoutAttributeService, CheckoutAttributeService>();
            services.AddScoped<ICheckoutAttributeParser, CheckoutAttributeParser>();
            services.AddScoped<ICheckoutAttributeFormatter, CheckoutAttributeFormatter>();
            services.AddScoped<IOrderProcessingService, OrderProcessingService>();
            services.AddScoped<IOrderService, OrderService>();
            services.AddScoped<IGiftCardService, GiftCardService>();
            services.AddScoped<IRewardPointService, RewardPointService>();

            services.AddScoped<IShippingService, ShippingService>();
            services.AddScoped<IPaymentMethod, CheckMoneyOrderPaymentMethod>();
            services.AddScoped<IPaymentPluginManager, PaymentPluginManager>();
            services.AddScoped<IPaymentService, PaymentService>();
            services.AddScoped<IDiscountService, DiscountService>();
            services.AddScoped<ITaxService, TaxService>();
            services.AddScoped<IPictureService, PictureService>();
            services.AddScoped<IDownloadService, DownloadService>();
        }
    }
}
