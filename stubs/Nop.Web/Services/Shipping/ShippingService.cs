// Stand-in for the host (nopCommerce): one rate method (base rate + rate per item, two options) and one pickup point provider. Not the real host.
using Nop.Core.Configuration;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Shipping.Pickup;

namespace Nop.Services.Shipping
{
    public class ShippingRateSettings : ISettings
    {
        public decimal BaseRate { get; set; }
        public decimal ExpressBaseRate { get; set; }
        public decimal RatePerItem { get; set; }
    }

    public class GetShippingOptionResponse
    {
        public IList<ShippingOption> ShippingOptions { get; set; } = new List<ShippingOption>();
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();
    }

    public interface IShippingService
    {
        Task<GetShippingOptionResponse> GetShippingOptionsAsync(IList<ShoppingCartItem> cart, Address shippingAddress, Customer customer = null,
            string allowedShippingRateComputationMethodSystemName = "", int storeId = 0);
        Task<GetPickupPointsResponse> GetPickupPointsAsync(int addressId, Customer customer, string providerSystemName = null, int storeId = 0);
    }

    public class ShippingService : IShippingService
    {
        public const string RateMethodSystemName = "Shipping.RateByItem";
        public const string PickupProviderSystemName = "Pickup.PickupInStore";
        private readonly ShippingRateSettings _rateSettings;
        private readonly StorePickupPointSettings _pickupPointSettings;
        private readonly IProductService _productService;
        private readonly IPriceCalculationService _priceCalculationService;

        public ShippingService(ShippingRateSettings rateSettings, StorePickupPointSettings pickupPointSettings, IProductService productService,
            IPriceCalculationService priceCalculationService)
        {
            _rateSettings = rateSettings;
            _pickupPointSettings = pickupPointSettings;
            _productService = productService;
            _priceCalculationService = priceCalculationService;
        }

        /// <summary>
        /// One built-in method gives Ground and Express, each priced at its base rate plus
        /// RatePerItem times the quantity of items that ship and lack free shipping (base 5, per
        /// item 2, 3 items gives 11); nopCommerce asks its shipping rate computation plug-ins
        /// instead.
        /// </summary>
        public async Task<GetShippingOptionResponse> GetShippingOptionsAsync(IList<ShoppingCartItem> cart, Address shippingAddress, Customer customer = null,
            string allowedShippingRateComputationMethodSystemName = "", int storeId = 0)
        {
            var response = new GetShippingOptionResponse();
            if (shippingAddress == null)
                response.Errors.Add("Shipping address is not set");
            if (!string.IsNullOrEmpty(allowedShippingRateComputationMethodSystemName)
                && !string.Equals(allowedShippingRateComputationMethodSystemName, RateMethodSystemName, StringComparison.InvariantCultureIgnoreCase))
                response.Errors.Add("Shipping rate computation method could not be loaded");
            if (!response.Success)
                return response;

            var items = 0;
            foreach (var sci in cart)
                if (await _productService.GetProductByIdAsync(sci.ProductId) is { IsShipEnabled: true, IsFreeShipping: false })
                    items += sci.Quantity;

            var options = new[] { ("Ground", _rateSettings.BaseRate, 0), ("Express", _rateSettings.ExpressBaseRate, 1) };
            // Rates are always rounded here, whereas nopCommerce rounds them only when
            // RoundPricesDuringCalculation is set.
            foreach (var (name, baseRate, displayOrder) in options)
                response.ShippingOptions.Add(new ShippingOption
                {
                    Name = name,
                    Description = $"{name} delivery",
                    Rate = await _priceCalculationService.RoundPriceAsync(baseRate + _rateSettings.RatePerItem * items),
                    ShippingRateComputationMethodSystemName = RateMethodSystemName,
                    DisplayOrder = displayOrder
                });
            return response;
        }

        /// <summary>
        /// A single pickup point with Id "1" is built from StorePickupPointSettings, in place of
        /// the pickup point provider plug-ins nopCommerce queries.
        /// </summary>
        public Task<GetPickupPointsResponse> GetPickupPointsAsync(int addressId, Customer customer, string providerSystemName = null, int storeId = 0)
        {
            var response = new GetPickupPointsResponse();
            if (!string.IsNullOrEmpty(providerSystemName)
                && !string.Equals(providerSystemName, PickupProviderSystemName, StringComparison.InvariantCultureIgnoreCase))
                response.Errors.Add("Pickup point provider could not be loaded");
            else if (string.IsNullOrEmpty(_pickupPointSettings.Name))
                response.Errors.Add("No pickup points are available");
            else
                response.PickupPoints.Add(new PickupPoint
                {
                    Id = "1",
                    Name = _pickupPointSettings.Name,
                    Description = _pickupPointSettings.Description,
                    Address = _pickupPointSettings.Address,
                    City = _pickupPointSettings.City,
                    ZipPostalCode = _pickupPointSettings.ZipPostalCode,
                    CountryCode = _pickupPointSettings.CountryCode,
                    OpeningHours = _pickupPointSettings.OpeningHours,
                    PickupFee = _pickupPointSettings.PickupFee,
                    ProviderSystemName = PickupProviderSystemName
                });
            return Task.FromResult(response);
        }
    }
}
