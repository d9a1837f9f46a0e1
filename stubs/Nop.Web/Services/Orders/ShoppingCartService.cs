// Stand-in for the host (nopCommerce): shopping cart (items, warnings, unit prices). Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;

namespace Nop.Services.Orders
{
    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null);
        Task<ShoppingCartItem> FindShoppingCartItemInTheCartAsync(IList<ShoppingCartItem> shoppingCart, ShoppingCartType shoppingCartType, Product product,
            string attributesXml = "", decimal customerEnteredPrice = decimal.Zero, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null);
        Task<IList<string>> AddToCartAsync(Customer customer, Product product, ShoppingCartType shoppingCartType, int storeId, string attributesXml = null,
            decimal customerEnteredPrice = decimal.Zero, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null, int quantity = 1,
            bool addRequiredProducts = true);
        Task<IList<string>> UpdateShoppingCartItemAsync(Customer customer, int shoppingCartItemId, string attributesXml, decimal customerEnteredPrice,
            DateTime? rentalStartDate = null, DateTime? rentalEndDate = null, int quantity = 1, bool resetCheckoutData = true);
        Task DeleteShoppingCartItemAsync(ShoppingCartItem shoppingCartItem, bool resetCheckoutData = true, bool ensureOnlyActiveCheckoutAttributes = false);
        Task<IList<string>> GetShoppingCartWarningsAsync(IList<ShoppingCartItem> shoppingCart, string checkoutAttributesXml, bool validateCheckoutAttributes);
        Task<IList<string>> GetShoppingCartItemWarningsAsync(Customer customer, ShoppingCartType shoppingCartType, Product product, int storeId,
            string attributesXml, decimal customerEnteredPrice, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null, int quantity = 1,
            bool addRequiredProducts = true, int shoppingCartItemId = 0, bool getStandardWarnings = true, bool getAttributesWarnings = true,
            bool getGiftCardWarnings = true, bool getRequiredProductWarnings = true, bool getRentalWarnings = true);
        Task<bool> ShoppingCartRequiresShippingAsync(IList<ShoppingCartItem> shoppingCart);
        Task<bool> ShoppingCartIsRecurringAsync(IList<ShoppingCartItem> shoppingCart);
        Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts);
        Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(Product product, Customer customer,
            ShoppingCartType shoppingCartType, int quantity, string attributesXml, decimal customerEnteredPrice, DateTime? rentalStartDate,
            DateTime? rentalEndDate, bool includeDiscounts);
        Task<(decimal subTotal, decimal discountAmount, List<Discount> appliedDiscounts, int? maximumDiscountQty)> GetSubTotalAsync(ShoppingCartItem shoppingCartItem,
            bool includeDiscounts);
    }

    public class ShoppingCartService : IShoppingCartService
    {
        private readonly IRepository<ShoppingCartItem> _sciRepository;
        private readonly IProductService _productService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IProductAttributeParser _productAttributeParser;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ICheckoutAttributeService _checkoutAttributeService;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly IEventPublisher _eventPublisher;
        private readonly ShoppingCartSettings _shoppingCartSettings;

        public ShoppingCartService(IRepository<ShoppingCartItem> sciRepository, IProductService productService,
            IProductAttributeService productAttributeService, IProductAttributeParser productAttributeParser,
            IPriceCalculationService priceCalculationService, ICustomerService customerService, IGenericAttributeService genericAttributeService,
            ICheckoutAttributeService checkoutAttributeService, ICheckoutAttributeParser checkoutAttributeParser, IEventPublisher eventPublisher,
            ShoppingCartSettings shoppingCartSettings)
        {
            _sciRepository = sciRepository;
            _productService = productService;
            _productAttributeService = productAttributeService;
            _productAttributeParser = productAttributeParser;
            _priceCalculationService = priceCalculationService;
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _checkoutAttributeService = checkoutAttributeService;
            _checkoutAttributeParser = checkoutAttributeParser;
            _eventPublisher = eventPublisher;
            _shoppingCartSettings = shoppingCartSettings;
        }

        /// <summary>
        /// A null customer gives an empty list in this stub, unlike nopCommerce, which throws
        /// ArgumentNullException.
        /// </summary>
        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null)
        {
            if (customer == null)
                return Task.FromResult<IList<ShoppingCartItem>>(new List<ShoppingCartItem>());
            var query = _sciRepository.Table.Where(sci => sci.CustomerId == customer.Id);
            if (shoppingCartType.HasValue)
            {
                var typeId = (int)shoppingCartType.Value;
                query = query.Where(sci => sci.ShoppingCartTypeId == typeId);
            }
            if (storeId > 0 && !_shoppingCartSettings.CartsSharedBetweenStores)
                query = query.Where(sci => sci.StoreId == storeId);
            if (productId > 0)
                query = query.Where(sci => sci.ProductId == productId);
            IList<ShoppingCartItem> cart = query.OrderBy(sci => sci.Id).ToList();
            return Task.FromResult(cart);
        }

        /// <summary>
        /// Compares no gift card recipient or sender fields, which nopCommerce also matches for
        /// gift card products.
        /// </summary>
        public async Task<ShoppingCartItem> FindShoppingCartItemInTheCartAsync(IList<ShoppingCartItem> shoppingCart, ShoppingCartType shoppingCartType,
            Product product, string attributesXml = "", decimal customerEnteredPrice = decimal.Zero, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null)
        {
            foreach (var sci in shoppingCart.Where(sci => sci.ShoppingCartType == shoppingCartType && sci.ProductId == product.Id))
            {
                if (!AttributesXml.AreEqual(sci.AttributesXml, attributesXml, "ProductAttribute"))
                    continue;
                if (product.CustomerEntersPrice && Math.Round(sci.CustomerEnteredPrice, 2) != Math.Round(customerEnteredPrice, 2))
                    continue;
                if (product.IsRental && (sci.RentalStartDateUtc != rentalStartDate || sci.RentalEndDateUtc != rentalEndDate))
                    continue;
                return sci;
            }
            return null;
        }

        /// <summary>
        /// The addRequiredProducts flag is only passed on, and no cart or wish list size limit is
        /// checked, while nopCommerce adds required products and enforces MaximumShoppingCartItems
        /// and MaximumWishlistItems.
        /// </summary>
        public async Task<IList<string>> AddToCartAsync(Customer customer, Product product, ShoppingCartType shoppingCartType, int storeId, string attributesXml = null,
            decimal customerEnteredPrice = decimal.Zero, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null, int quantity = 1,
            bool addRequiredProducts = true)
        {
            if (customer == null || product == null)
                return new List<string> { "Customer or product is not specified" };
            if (quantity <= 0)
                return new List<string> { "Quantity should be positive" };

            var cart = await GetShoppingCartAsync(customer, shoppingCartType, storeId);
            var existing = await FindShoppingCartItemInTheCartAsync(cart, shoppingCartType, product, attributesXml, customerEnteredPrice, rentalStartDate, rentalEndDate);
            var newQuantity = (existing?.Quantity ?? 0) + quantity;
            var warnings = await GetShoppingCartItemWarningsAsync(customer, shoppingCartType, product, storeId, attributesXml, customerEnteredPrice,
                rentalStartDate, rentalEndDate, newQuantity, addRequiredProducts, existing?.Id ?? 0);
            if (warnings.Any())
                return warnings;

            await ResetCheckoutDataAsync(customer, storeId);
            var now = DateTime.UtcNow;
            if (existing != null)
            {
                existing.Quantity = newQuantity;
                existing.UpdatedOnUtc = now;
                await _sciRepository.UpdateAsync(existing);
            }
            else
            {
                await _sciRepository.InsertAsync(new ShoppingCartItem
                {
                    CustomerId = customer.Id,
                    StoreId = storeId,
                    ShoppingCartType = shoppingCartType,
                    ProductId = product.Id,
                    AttributesXml = attributesXml ?? string.Empty,
                    CustomerEnteredPrice = customerEnteredPrice,
                    Quantity = quantity,
                    RentalStartDateUtc = rentalStartDate,
                    RentalEndDateUtc = rentalEndDate,
                    CreatedOnUtc = now,
                    UpdatedOnUtc = now
                });
            }
            return warnings;
        }

        public async Task<IList<string>> UpdateShoppingCartItemAsync(Customer customer, int shoppingCartItemId, string attributesXml, decimal customerEnteredPrice,
            DateTime? rentalStartDate = null, DateTime? rentalEndDate = null, int quantity = 1, bool resetCheckoutData = true)
        {
            var warnings = new List<string>();
            var sci = await _sciRepository.GetByIdAsync(shoppingCartItemId);
            if (sci == null || customer == null || sci.CustomerId != customer.Id)
                return warnings;

            if (quantity <= 0)
            {
                await DeleteShoppingCartItemAsync(sci, resetCheckoutData, true);
                return warnings;
            }

            var product = await _productService.GetProductByIdAsync(sci.ProductId);
            warnings.AddRange(await GetShoppingCartItemWarningsAsync(customer, sci.ShoppingCartType, product, sci.StoreId, attributesXml,
                customerEnteredPrice, rentalStartDate, rentalEndDate, quantity, false, sci.Id));
            if (warnings.Any())
                return warnings;

            if (resetCheckoutData)
                await ResetCheckoutDataAsync(customer, sci.StoreId);
            sci.Quantity = quantity;
            sci.AttributesXml = attributesXml ?? string.Empty;
            sci.CustomerEnteredPrice = customerEnteredPrice;
            sci.RentalStartDateUtc = rentalStartDate;
            sci.RentalEndDateUtc = rentalEndDate;
            sci.UpdatedOnUtc = DateTime.UtcNow;
            await _sciRepository.UpdateAsync(sci);
            return warnings;
        }

        public async Task DeleteShoppingCartItemAsync(ShoppingCartItem shoppingCartItem, bool resetCheckoutData = true, bool ensureOnlyActiveCheckoutAttributes = false)
        {
            if (shoppingCartItem == null)
                return;
            var customer = await _customerService.GetCustomerByIdAsync(shoppingCartItem.CustomerId);
            var storeId = shoppingCartItem.StoreId;
            if (resetCheckoutData && customer != null)
                await ResetCheckoutDataAsync(customer, storeId);

            await _sciRepository.DeleteAsync(shoppingCartItem);

            if (!ensureOnlyActiveCheckoutAttributes || customer == null || shoppingCartItem.ShoppingCartType != ShoppingCartType.ShoppingCart)
                return;

            //drop the checkout attributes that need shippable products when the cart does not need shipping any more
            var cart = await GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId);
            var allowedIds = (await _checkoutAttributeService.GetAllCheckoutAttributesAsync(storeId, !await ShoppingCartRequiresShippingAsync(cart)))
                .Select(a => a.Id).ToList();
            var xml = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, storeId);
            var newXml = xml;
            foreach (var attribute in (await _checkoutAttributeParser.ParseCheckoutAttributesAsync(xml)).Where(a => !allowedIds.Contains(a.Id)))
                newXml = _checkoutAttributeParser.RemoveCheckoutAttribute(newXml, attribute);
            if (newXml != xml)
                await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.CheckoutAttributes, newXml, storeId);
        }

        /// <summary>
        /// With validateCheckoutAttributes false this stub returns no warnings at all, unlike
        /// nopCommerce, which still checks the cart for mixed standard and recurring products.
        /// </summary>
        public async Task<IList<string>> GetShoppingCartWarningsAsync(IList<ShoppingCartItem> shoppingCart, string checkoutAttributesXml, bool validateCheckoutAttributes)
        {
            var warnings = new List<string>();
            if (shoppingCart == null || !shoppingCart.Any() || !validateCheckoutAttributes)
                return warnings;

            var attributes = await _checkoutAttributeService.GetAllCheckoutAttributesAsync(shoppingCart[0].StoreId,
                !await ShoppingCartRequiresShippingAsync(shoppingCart));
            foreach (var attribute in attributes.Where(a => a.IsRequired))
            {
                if (await _checkoutAttributeParser.IsConditionMetAsync(attribute, checkoutAttributesXml) == false)
                    continue;
                var values = _checkoutAttributeParser.ParseValues(checkoutAttributesXml, attribute.Id);
                var valueIds = (await _checkoutAttributeService.GetCheckoutAttributeValuesAsync(attribute.Id)).Select(v => v.Id.ToString()).ToList();
                var found = attribute.ShouldHaveValues()
                    ? values.Any(v => valueIds.Contains(v.Trim()))
                    : values.Any(v => !string.IsNullOrWhiteSpace(v));
                if (!found)
                    warnings.Add($"{(attribute.ShouldHaveValues() ? "Please select" : "Please enter")} {(string.IsNullOrEmpty(attribute.TextPrompt) ? attribute.Name : attribute.TextPrompt)}");
            }
            return warnings;
        }

        /// <summary>
        /// Ignores getGiftCardWarnings, getRequiredProductWarnings and addRequiredProducts, and
        /// checks no ACL, store mapping or availability dates as nopCommerce does.
        /// </summary>
        public async Task<IList<string>> GetShoppingCartItemWarningsAsync(Customer customer, ShoppingCartType shoppingCartType, Product product, int storeId,
            string attributesXml, decimal customerEnteredPrice, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null, int quantity = 1,
            bool addRequiredProducts = true, int shoppingCartItemId = 0, bool getStandardWarnings = true, bool getAttributesWarnings = true,
            bool getGiftCardWarnings = true, bool getRequiredProductWarnings = true, bool getRentalWarnings = true)
        {
            var warnings = new List<string>();
            if (product == null)
            {
                warnings.Add("Product is not found");
                return warnings;
            }

            if (getStandardWarnings)
            {
                if (product.Deleted)
                    warnings.Add("Product is deleted");
                if (!product.Published)
                    warnings.Add("Product is not published");
                if (product.ProductType != ProductType.SimpleProduct)
                    warnings.Add("This is not a simple product");
                if (product.DisableBuyButton || product.CallForPrice)
                    warnings.Add("Buying is disabled for this product");
                if (product.CustomerEntersPrice && (customerEnteredPrice < product.MinimumCustomerEnteredPrice
                    || customerEnteredPrice > product.MaximumCustomerEnteredPrice))
                    warnings.Add($"The price must be from {product.MinimumCustomerEnteredPrice:0.00} to {product.MaximumCustomerEnteredPrice:0.00}");
                if (quantity < product.OrderMinimumQuantity)
                    warnings.Add($"The minimum quantity allowed for purchase is {product.OrderMinimumQuantity}.");
                if (quantity > product.OrderMaximumQuantity)
                    warnings.Add($"The maximum quantity allowed for purchase is {product.OrderMaximumQuantity}.");
                var allowed = _productService.ParseAllowedQuantities(product);
                if (allowed.Any() && !allowed.Contains(quantity))
                    warnings.Add($"Allowed quantities for this product: {string.Join(", ", allowed)}");

                int? available = null;
                if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock && product.BackorderMode == BackorderMode.NoBackorders)
                    available = product.StockQuantity;
                else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes
                    && await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml) is { AllowOutOfStockOrders: false } combination)
                    available = combination.StockQuantity;
                if (available < quantity)
                    warnings.Add(available <= 0 ? "Out of stock"
                        : $"Your quantity exceeds stock on hand. The maximum quantity that can be added is {available}.");
            }

            if (getAttributesWarnings)
            {
                var mappings = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id);
                if ((await _productAttributeParser.ParseProductAttributeMappingsAsync(attributesXml)).Any(m => m.ProductId != product.Id))
                    warnings.Add("Attribute error");
                foreach (var mapping in mappings.Where(m => m.IsRequired))
                {
                    var found = mapping.ShouldHaveValues()
                        ? (await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml, mapping.Id)).Any()
                        : _productAttributeParser.ParseValues(attributesXml, mapping.Id).Any(v => !string.IsNullOrWhiteSpace(v));
                    if (!found)
                    {
                        var name = string.IsNullOrEmpty(mapping.TextPrompt)
                            ? (await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId))?.Name
                            : mapping.TextPrompt;
                        warnings.Add($"{(mapping.ShouldHaveValues() ? "Please select" : "Please enter")} {name}");
                    }
                }
            }

            if (getRentalWarnings && product.IsRental)
            {
                if (!rentalStartDate.HasValue)
                    warnings.Add("Rental start date should be entered");
                if (!rentalEndDate.HasValue)
                    warnings.Add("Rental end date should be entered");
                if (rentalStartDate > rentalEndDate)
                    warnings.Add("Rental start date should be less than end date");
                if (shoppingCartItemId == 0 && rentalStartDate < DateTime.UtcNow.Date)
                    warnings.Add("Rental start date should be the future date");
            }
            return warnings;
        }

        public async Task<bool> ShoppingCartRequiresShippingAsync(IList<ShoppingCartItem> shoppingCart)
        {
            foreach (var sci in shoppingCart)
                if ((await _productService.GetProductByIdAsync(sci.ProductId))?.IsShipEnabled == true)
                    return true;
            return false;
        }

        public async Task<bool> ShoppingCartIsRecurringAsync(IList<ShoppingCartItem> shoppingCart)
        {
            foreach (var sci in shoppingCart)
                if ((await _productService.GetProductByIdAsync(sci.ProductId))?.IsRecurring == true)
                    return true;
            return false;
        }

        public async Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts)
        {
            var priceEvent = new GetShoppingCartItemUnitPriceEvent { ShoppingCartItem = shoppingCartItem };
            await _eventPublisher.PublishAsync(priceEvent);
            if (priceEvent.StopProcessing)
                return (priceEvent.UnitPrice, priceEvent.DiscountAmount, priceEvent.AppliedDiscounts ?? new List<Discount>());

            var product = await _productService.GetProductByIdAsync(shoppingCartItem.ProductId);
            var customer = await _customerService.GetCustomerByIdAsync(shoppingCartItem.CustomerId);
            return await GetUnitPriceAsync(product, customer, shoppingCartItem.ShoppingCartType, shoppingCartItem.Quantity, shoppingCartItem.AttributesXml,
                shoppingCartItem.CustomerEnteredPrice, shoppingCartItem.RentalStartDateUtc, shoppingCartItem.RentalEndDateUtc, includeDiscounts);
        }

        /// <summary>
        /// Ignores shoppingCartType and the rental dates, while nopCommerce multiplies a rental
        /// product's price by the number of rental periods.
        /// </summary>
        public async Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(Product product, Customer customer,
            ShoppingCartType shoppingCartType, int quantity, string attributesXml, decimal customerEnteredPrice, DateTime? rentalStartDate,
            DateTime? rentalEndDate, bool includeDiscounts)
        {
            if (product == null)
                return (decimal.Zero, decimal.Zero, new List<Discount>());
            if (product.CustomerEntersPrice)
                return (await _priceCalculationService.RoundPriceAsync(customerEnteredPrice), decimal.Zero, new List<Discount>());

            var combination = await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml);
            if (combination?.OverriddenPrice is decimal overriddenPrice)
                return (await _priceCalculationService.RoundPriceAsync(overriddenPrice), decimal.Zero, new List<Discount>());

            var attributesTotal = decimal.Zero;
            foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml))
                attributesTotal += await _priceCalculationService.GetProductAttributeValuePriceAdjustmentAsync(product, value, customer);
            var (_, finalPrice, discountAmount, appliedDiscounts) = await _priceCalculationService.GetFinalPriceAsync(product, customer,
                attributesTotal, includeDiscounts, quantity);
            return (finalPrice, discountAmount, appliedDiscounts);
        }

        /// <summary>
        /// Applies the discount to every unit and always returns a null maximumDiscountQty, unlike
        /// nopCommerce, which limits discounted units by a discount's maximum discounted quantity.
        /// </summary>
        public async Task<(decimal subTotal, decimal discountAmount, List<Discount> appliedDiscounts, int? maximumDiscountQty)> GetSubTotalAsync(
            ShoppingCartItem shoppingCartItem, bool includeDiscounts)
        {
            var (unitPrice, discountAmount, appliedDiscounts) = await GetUnitPriceAsync(shoppingCartItem, includeDiscounts);
            return (unitPrice * shoppingCartItem.Quantity, discountAmount * shoppingCartItem.Quantity, appliedDiscounts, null);
        }

        private Task ResetCheckoutDataAsync(Customer customer, int storeId)
        {
            return _customerService.ResetCheckoutDataAsync(customer, storeId, false, false, true, true, true);
        }
    }
}
