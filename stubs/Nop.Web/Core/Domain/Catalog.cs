// Stand-in for the host (nopCommerce): catalog entities and enums. Not the real host.
namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public int ProductTypeId { get; set; } = (int)ProductType.SimpleProduct;
        public ProductType ProductType { get => (ProductType)ProductTypeId; set => ProductTypeId = (int)value; }
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public int VendorId { get; set; }
        public bool IsGiftCard { get; set; }
        public bool IsRental { get; set; }
        public bool IsRecurring { get; set; }
        public bool IsShipEnabled { get; set; } = true;
        public bool IsFreeShipping { get; set; }
        public decimal AdditionalShippingCharge { get; set; }
        public decimal Weight { get; set; }
        public bool IsTaxExempt { get; set; }
        public int TaxCategoryId { get; set; }
        public int ManageInventoryMethodId { get; set; }
        public ManageInventoryMethod ManageInventoryMethod { get => (ManageInventoryMethod)ManageInventoryMethodId; set => ManageInventoryMethodId = (int)value; }
        public int StockQuantity { get; set; }
        public int BackorderModeId { get; set; }
        public BackorderMode BackorderMode { get => (BackorderMode)BackorderModeId; set => BackorderModeId = (int)value; }
        public int OrderMinimumQuantity { get; set; } = 1;
        public int OrderMaximumQuantity { get; set; } = 10000;
        public string AllowedQuantities { get; set; }
        public bool DisableBuyButton { get; set; }
        public bool CallForPrice { get; set; }
        public decimal Price { get; set; }
        public bool CustomerEntersPrice { get; set; }
        public decimal MinimumCustomerEnteredPrice { get; set; }
        public decimal MaximumCustomerEnteredPrice { get; set; }
        public bool LimitedToStores { get; set; }
        public bool Published { get; set; } = true;
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public class ProductAttribute : BaseEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ProductAttributeMapping : BaseEntity
    {
        public int ProductId { get; set; }
        public int ProductAttributeId { get; set; }
        public string TextPrompt { get; set; }
        public bool IsRequired { get; set; }
        public int AttributeControlTypeId { get; set; }
        public AttributeControlType AttributeControlType { get => (AttributeControlType)AttributeControlTypeId; set => AttributeControlTypeId = (int)value; }
        public string DefaultValue { get; set; }
        public string ConditionAttributeXml { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductAttributeValue : BaseEntity
    {
        public int ProductAttributeMappingId { get; set; }
        public string Name { get; set; }
        public string ColorSquaresRgb { get; set; }
        public decimal PriceAdjustment { get; set; }
        public bool PriceAdjustmentUsePercentage { get; set; }
        public decimal WeightAdjustment { get; set; }
        public bool IsPreSelected { get; set; }
        public int DisplayOrder { get; set; }
        public int PictureId { get; set; }
    }

    public class ProductAttributeCombination : BaseEntity
    {
        public int ProductId { get; set; }
        public string AttributesXml { get; set; }
        public int StockQuantity { get; set; }
        public bool AllowOutOfStockOrders { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public decimal? OverriddenPrice { get; set; }
        public int PictureId { get; set; }
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int ParentCategoryId { get; set; }
        public bool LimitedToStores { get; set; }
        public bool Published { get; set; } = true;
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public bool IsFeaturedProduct { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool LimitedToStores { get; set; }
        public bool Published { get; set; } = true;
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
        public bool IsFeaturedProduct { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductPicture : BaseEntity
    {
        public int ProductId { get; set; }
        public int PictureId { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// This stub defines only SimpleProduct, whereas nopCommerce's ProductType also has
    /// GroupedProduct with the value 10.
    /// </summary>
    public enum ProductType
    {
        SimpleProduct = 5
    }

    public enum ManageInventoryMethod
    {
        DontManageStock = 0,
        ManageStock = 1,
        ManageStockByAttributes = 2
    }

    /// <summary>
    /// This stub defines only NoBackorders, whereas nopCommerce's BackorderMode also has
    /// AllowQtyBelow0 (1) and AllowQtyBelow0AndNotifyCustomer (2).
    /// </summary>
    public enum BackorderMode
    {
        NoBackorders = 0
    }

    public enum AttributeControlType
    {
        DropdownList = 1,
        RadioList = 2,
        Checkboxes = 3,
        TextBox = 4,
        MultilineTextbox = 10,
        Datepicker = 20,
        FileUpload = 30,
        ColorSquares = 40,
        ImageSquares = 45,
        ReadonlyCheckboxes = 50
    }

    public enum ProductSortingEnum
    {
        Position = 0,
        NameAsc = 5,
        NameDesc = 6,
        PriceAsc = 10,
        PriceDesc = 11,
        CreatedOn = 15
    }
}
