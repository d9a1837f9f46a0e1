// Stand-in for the host (nopCommerce's Nop.Web): the program that loads the plug-in. Not the real host.
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json.Serialization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Web.Infrastructure;

var options = new WebApplicationOptions { Args = args };
if (typeof(Program).Assembly == System.Reflection.Assembly.GetEntryAssembly() && !args.Any(a => a.Contains("contentRoot", StringComparison.OrdinalIgnoreCase)))
{
    var dir = new DirectoryInfo(AppContext.BaseDirectory);
    while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Nop.Web.csproj")))
        dir = dir.Parent;
    options = new WebApplicationOptions
    {
        Args = args,
        ContentRootPath = File.Exists("Nop.Web.csproj") ? Directory.GetCurrentDirectory() : dir?.FullName ?? Path.Combine(Directory.GetCurrentDirectory(), "stubs", "Nop.Web")
    };
}

var builder = WebApplication.CreateBuilder(options);
var mvc = builder.Services.AddControllersWithViews(o => o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
    .AddNewtonsoftJson(o => o.SerializerSettings.ContractResolver = new DefaultContractResolver())
    .AddRazorRuntimeCompilation();
builder.Services.AddAntiforgery();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(o => o.LoginPath = "/login");
DataRegistration.Register(builder.Services);
Nop.Services.ServicesARegistration.Register(builder.Services);
Nop.Services.ServicesBRegistration.Register(builder.Services);
Nop.Web.Framework.WebRegistration.Register(builder.Services);
PluginHost.Load(builder, mvc);

var app = builder.Build();
EngineContext.Create(app.Services);
DatabaseInitializer.EnsureCreated(app.Services);
using (var scope = app.Services.CreateScope())
    await PluginHost.InstallPendingAsync(scope.ServiceProvider);

app.UseStaticFiles();
var pluginsDir = Path.Combine(app.Environment.ContentRootPath, "Plugins");
if (Directory.Exists(pluginsDir))
{
    var types = new FileExtensionContentTypeProvider();
    // Only these eight extensions keep a content type, so any other file under Plugins has no
    // known type and UseStaticFiles does not serve it, because ServeUnknownFileTypes is left off.
    foreach (var extension in types.Mappings.Keys.Except([".js", ".css", ".png", ".gif", ".jpg", ".svg", ".woff", ".woff2"]).ToList())
        types.Mappings.Remove(extension);
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(pluginsDir), RequestPath = "/Plugins", ContentTypeProvider = types });
}
app.UseRouting();
PluginHost.Configure(app);
app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
PluginHost.MapRoutes(app);
app.MapControllerRoute("Homepage", "", new { controller = "Home", action = "Index" });
app.MapControllerRoute("OrderDetails", "orderdetails/{orderId:int}", new { controller = "Order", action = "Details" });
app.MapControllerRoute("Login", "login", new { controller = "Customer", action = "Login" });
app.MapControllerRoute("Logout", "logout", new { controller = "Customer", action = "Logout" });
app.MapControllerRoute("ShoppingCart", "cart", new { controller = "ShoppingCart", action = "Cart" });
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

public partial class Program { }
