// Stand-in for the host (nopCommerce): admin model factories, address mapping and address validator. Not the real host.
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Vendors;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Tax;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Orders;

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TEntity ToEntity<TEntity>(this AddressModel model) where TEntity : Address, new() => (TEntity)model.ToEntity(new TEntity());

        public static Address ToEntity(this AddressModel model, Address entity)
        {
            entity.Id = model.Id;
            entity.FirstName = model.FirstName;
            entity.LastName = model.LastName;
            entity.Email = model.Email;
            entity.Company = model.Company;
            entity.CountryId = model.CountryId;
            entity.StateProvinceId = model.StateProvinceId;
            entity.County = model.County;
            entity.City = model.City;
            entity.Address1 = model.Address1;
            entity.Address2 = model.Address2;
            entity.ZipPostalCode = model.ZipPostalCode;
            entity.PhoneNumber = model.PhoneNumber;
            entity.FaxNumber = model.FaxNumber;
            return entity;
        }

        public static AddressModel ToModel(this Address entity, AddressModel model)
        {
            model ??= new AddressModel();
            model.Id = entity.Id;
            model.FirstName = entity.FirstName;
            model.LastName = entity.LastName;
            model.Email = entity.Email;
            model.Company = entity.Company;
            model.CountryId = entity.CountryId;
            model.StateProvinceId = entity.StateProvinceId;
            model.County = entity.County;
            model.City = entity.City;
            model.Address1 = entity.Address1;
            model.Address2 = entity.Address2;
            model.ZipPostalCode = entity.ZipPostalCode;
            model.PhoneNumber = entity.PhoneNumber;
            model.FaxNumber = entity.FaxNumber;
            return model;
        }
    }
}

namespace Nop.Web.Areas.Admin.Validators.Common
{
    public class AddressValidator : AbstractValidator<AddressModel>
    {
        public AddressValidator(ILocalizationService localizationService, AddressSettings addressSettings)
        {
            string T(string key) => localizationService.GetResourceAsync(key).GetAwaiter().GetResult();

            RuleFor(m => m.FirstName).NotEmpty().WithMessage(T("Admin.Address.Fields.FirstName.Required"));
            RuleFor(m => m.LastName).NotEmpty().WithMessage(T("Admin.Address.Fields.LastName.Required"));
            RuleFor(m => m.Email).NotEmpty().WithMessage(T("Admin.Address.Fields.Email.Required"));
            RuleFor(m => m.Email).Must(CommonHelper.IsValidEmail).When(m => !string.IsNullOrEmpty(m.Email)).WithMessage(T("Admin.Common.WrongEmail"));
            if (addressSettings.CompanyEnabled && addressSettings.CompanyRequired)
                RuleFor(m => m.Company).NotEmpty().WithMessage(T("Admin.Address.Fields.Company.Required"));
            if (addressSettings.CountryEnabled)
                RuleFor(m => m.CountryId).NotNull().NotEqual(0).WithMessage(T("Admin.Address.Fields.Country.Required"));
            if (addressSettings.CountyEnabled && addressSettings.CountyRequired)
                RuleFor(m => m.County).NotEmpty().WithMessage(T("Admin.Address.Fields.County.Required"));
            if (addressSettings.CityEnabled && addressSettings.CityRequired)
                RuleFor(m => m.City).NotEmpty().WithMessage(T("Admin.Address.Fields.City.Required"));
            if (addressSettings.StreetAddressEnabled && addressSettings.StreetAddressRequired)
                RuleFor(m => m.Address1).NotEmpty().WithMessage(T("Admin.Address.Fields.Address1.Required"));
            if (addressSettings.StreetAddress2Enabled && addressSettings.StreetAddress2Required)
                RuleFor(m => m.Address2).NotEmpty().WithMessage(T("Admin.Address.Fields.Address2.Required"));
            if (addressSettings.ZipPostalCodeEnabled && addressSettings.ZipPostalCodeRequired)
                RuleFor(m => m.ZipPostalCode).NotEmpty().WithMessage(T("Admin.Address.Fields.ZipPostalCode.Required"));
            if (addressSettings.PhoneEnabled && addressSettings.PhoneRequired)
                RuleFor(m => m.PhoneNumber).NotEmpty().WithMessage(T("Admin.Address.Fields.PhoneNumber.Required"));
            if (addressSettings.FaxEnabled && addressSettings.FaxRequired)
                RuleFor(m => m.FaxNumber).NotEmpty().WithMessage(T("Admin.Address.Fields.FaxNumber.Required"));
        }
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareCategoriesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        Task PrepareManufacturersAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        Task PrepareVendorsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly ILocalizationService _localizationService;
        private readonly IRepository<Category> _categoryRepository;
        private readonly IRepository<Manufacturer> _manufacturerRepository;
        private readonly IRepository<Vendor> _vendorRepository;

        public BaseAdminModelFactory(ILocalizationService localizationService, IRepository<Category> categoryRepository,
            IRepository<Manufacturer> manufacturerRepository, IRepository<Vendor> vendorRepository)
        {
            _localizationService = localizationService;
            _categoryRepository = categoryRepository;
            _manufacturerRepository = manufacturerRepository;
            _vendorRepository = vendorRepository;
        }

        private async Task FillAsync(IList<SelectListItem> items, IEnumerable<(int id, string name)> values, bool withSpecialDefaultItem, string defaultItemText)
        {
            ArgumentNullException.ThrowIfNull(items);
            foreach (var (id, name) in values)
                items.Add(new SelectListItem(name, id.ToString()));
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem(defaultItemText ?? await _localizationService.GetResourceAsync("Admin.Common.All"), "0"));
        }

        public async Task PrepareCategoriesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            var all = await _categoryRepository.GetAllAsync(q => q.Where(c => !c.Deleted).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name));
            string Path(Category c) => all.FirstOrDefault(p => p.Id == c.ParentCategoryId && p.Id != c.Id) is { } parent ? Path(parent) + " >> " + c.Name : c.Name;
            await FillAsync(items, all.Select(c => (c.Id, Path(c))), withSpecialDefaultItem, defaultItemText);
        }

        public async Task PrepareManufacturersAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null) =>
            await FillAsync(items, (await _manufacturerRepository.GetAllAsync(q => q.Where(m => !m.Deleted).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Name)))
                .Select(m => (m.Id, m.Name)), withSpecialDefaultItem, defaultItemText);

        public async Task PrepareVendorsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null) =>
            await FillAsync(items, (await _vendorRepository.GetAllAsync(q => q.Where(v => !v.Deleted).OrderBy(v => v.Name)))
                .Select(v => (v.Id, v.Name)), withSpecialDefaultItem, defaultItemText);
    }

    public interface IAddressModelFactory
    {
        Task PrepareAddressModelAsync(AddressModel model, Address address = null);
    }

    public class AddressModelFactory : IAddressModelFactory
    {
        private readonly AddressSettings _addressSettings;
        private readonly ICountryService _countryService;
        private readonly ILocalizationService _localizationService;
        private readonly IStateProvinceService _stateProvinceService;

        public AddressModelFactory(AddressSettings addressSettings, ICountryService countryService,
            ILocalizationService localizationService, IStateProvinceService stateProvinceService)
        {
            _addressSettings = addressSettings;
            _countryService = countryService;
            _localizationService = localizationService;
            _stateProvinceService = stateProvinceService;
        }

        /// <summary>
        /// Unlike the host's factory, which also prepares the custom address attributes of the
        /// model, this stub fills only the field flags and the country and state lists.
        /// </summary>
        public async Task PrepareAddressModelAsync(AddressModel model, Address address = null)
        {
            ArgumentNullException.ThrowIfNull(model);
            var s = _addressSettings;
            model.FirstNameRequired = model.LastNameRequired = model.EmailRequired = true;
            model.CompanyEnabled = s.CompanyEnabled; model.CompanyRequired = s.CompanyRequired;
            model.CountryEnabled = s.CountryEnabled; model.CountryRequired = s.CountryEnabled;
            model.StateProvinceEnabled = s.StateProvinceEnabled;
            model.CountyEnabled = s.CountyEnabled; model.CountyRequired = s.CountyRequired;
            model.CityEnabled = s.CityEnabled; model.CityRequired = s.CityRequired;
            model.StreetAddressEnabled = s.StreetAddressEnabled; model.StreetAddressRequired = s.StreetAddressRequired;
            model.StreetAddress2Enabled = s.StreetAddress2Enabled; model.StreetAddress2Required = s.StreetAddress2Required;
            model.ZipPostalCodeEnabled = s.ZipPostalCodeEnabled; model.ZipPostalCodeRequired = s.ZipPostalCodeRequired;
            model.PhoneEnabled = s.PhoneEnabled; model.PhoneRequired = s.PhoneRequired;
            model.FaxEnabled = s.FaxEnabled; model.FaxRequired = s.FaxRequired;

            if (s.CountryEnabled)
            {
                model.AvailableCountries.Add(new SelectListItem(await _localizationService.GetResourceAsync("Admin.Address.SelectCountry"), "0"));
                foreach (var country in await _countryService.GetAllCountriesAsync(showHidden: true))
                    model.AvailableCountries.Add(new SelectListItem(country.Name, country.Id.ToString(), country.Id == model.CountryId));
            }

            if (s.CountryEnabled && s.StateProvinceEnabled)
            {
                var states = await _stateProvinceService.GetStateProvincesByCountryIdAsync(model.CountryId ?? 0);
                foreach (var state in states)
                    model.AvailableStates.Add(new SelectListItem(state.Name, state.Id.ToString(), state.Id == model.StateProvinceId));
                if (!states.Any())
                    model.AvailableStates.Add(new SelectListItem(await _localizationService.GetResourceAsync("Admin.Address.OtherNonUS"), "0"));
            }
        }
    }

    public interface IOrderModelFactory
    {
        Task<AddProductToOrderModel> PrepareAddProductToOrderModelAsync(AddProductToOrderModel model, Order order, Product product);
    }

    public class OrderModelFactory : IOrderModelFactory
    {
        private readonly ICustomerService _customerService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IProductAttributeService _productAttributeService;
        private readonly ITaxService _taxService;

        public OrderModelFactory(ICustomerService customerService, IPriceCalculationService priceCalculationService,
            IPriceFormatter priceFormatter, IProductAttributeService productAttributeService, ITaxService taxService)
        {
            _customerService = customerService;
            _priceCalculationService = priceCalculationService;
            _priceFormatter = priceFormatter;
            _productAttributeService = productAttributeService;
            _taxService = taxService;
        }

        /// <summary>
        /// The host's factory also fills in the gift card and rental details of the product. This
        /// stub fills only the name, the two unit prices and the attributes with their values.
        /// </summary>
        public async Task<AddProductToOrderModel> PrepareAddProductToOrderModelAsync(AddProductToOrderModel model, Order order, Product product)
        {
            ArgumentNullException.ThrowIfNull(model);
            ArgumentNullException.ThrowIfNull(order);
            ArgumentNullException.ThrowIfNull(product);

            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            model.ProductId = product.Id;
            model.OrderId = order.Id;
            model.Name = product.Name;
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, decimal.Zero, true, 1);
            model.UnitPriceExclTax = (await _taxService.GetProductPriceAsync(product, finalPrice, false, customer)).price;
            model.UnitPriceInclTax = (await _taxService.GetProductPriceAsync(product, finalPrice, true, customer)).price;

            foreach (var mapping in await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id))
            {
                var attribute = await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId);
                var attributeModel = new AddProductToOrderModel.ProductAttributeModel
                {
                    Id = mapping.Id,
                    ProductAttributeId = mapping.ProductAttributeId,
                    Name = attribute?.Name,
                    TextPrompt = mapping.TextPrompt,
                    IsRequired = mapping.IsRequired,
                    DefaultValue = mapping.DefaultValue,
                    AttributeControlType = mapping.AttributeControlType
                };
                foreach (var value in await _productAttributeService.GetProductAttributeValuesAsync(mapping.Id))
                {
                    var valueModel = new AddProductToOrderModel.ProductAttributeValueModel { Id = value.Id, Name = value.Name, IsPreSelected = value.IsPreSelected };
                    if (value.PriceAdjustmentUsePercentage)
                    {
                        valueModel.PriceAdjustmentValue = value.PriceAdjustment;
                        if (value.PriceAdjustment != decimal.Zero)
                            valueModel.PriceAdjustment = $"{(value.PriceAdjustment > 0 ? "+" : "")}{value.PriceAdjustment:0.##}%";
                    }
                    else
                    {
                        valueModel.PriceAdjustmentValue = await _priceCalculationService.GetProductAttributeValuePriceAdjustmentAsync(product, value, customer);
                        if (valueModel.PriceAdjustmentValue > decimal.Zero)
                            valueModel.PriceAdjustment = "+" + await _priceFormatter.FormatPriceAsync(valueModel.PriceAdjustmentValue);
                        else if (valueModel.PriceAdjustmentValue < decimal.Zero)
                            valueModel.PriceAdjustment = "-" + await _priceFormatter.FormatPriceAsync(-valueModel.PriceAdjustmentValue);
                    }
                    attributeModel.Values.Add(valueModel);
                }
                model.ProductAttributes.Add(attributeModel);
            }

            return model;
        }
    }
}
