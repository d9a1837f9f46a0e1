// Stand-in for the host (nopCommerce): constants of service namespaces the plug-in reads. Not the real host.
namespace Nop.Services.Localization
{
    public static class NopLocalizationDefaults
    {
        public const string PermissionLocaleStringResourcesPrefix = "Permission.";
    }
}
