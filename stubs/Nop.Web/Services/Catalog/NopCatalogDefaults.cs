// Stand-in for the host (nopCommerce): catalog constants (form control names). Not the real host.
namespace Nop.Services.Catalog
{
    public static class NopCatalogDefaults
    {
        public static string CheckoutAttributeControlName => "checkout_attribute_{0}";
    }
}
