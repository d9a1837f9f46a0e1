/*
 * Drives a running store through its admin and shop pages and checks the plug-in's side of each
 * host job by reading the SQLite file directly. Most tests use the collection's shared host and
 * undo their setting changes in finally blocks. The install and version-update tests build their
 * own StoreHost instances, copy one database file to another host's path, and call Restore
 * afterwards so the shared host's services are current again. Sql is the one path to the database,
 * and Setting and Resource are lookups built on it. FormOf, ConfigureUrl and Configure together
 * load, change and re-post the configuration form the way a browser would.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

/// <summary>Jobs the host calls: install, update, uninstall, configuration, menu, widget, warnings, event handlers, debug log.</summary>
[Collection("host")]
public class HostCallsTests(StoreHost host)
{
    /// <summary>
    /// Plug-in system name as it appears in installedplugins, in the active widget list and in the
    /// Install and Uninstall posts.
    /// </summary>
    private const string SystemName = "Misc.PhoneAndManualOrders";
    private const string Permission = "MelveVo.PhoneAndManualOrders.CreateOrders";
    /// <summary>
    /// Resource key of the licence message. Its row is one of the install artefacts, and the update
    /// test deletes it to see startup add it back.
    /// </summary>
    private const string Unregistered = "MelveVo.PhoneAndManualOrders.Licence.Unregistered";

    /// <summary>
    /// Runs one statement and returns the first column of the first row, or null when there is no
    /// row or the value is a database null. Values bind in order as $p0, $p1 and so on. SQLite
    /// integers come back as long, so callers cast counts and ids to long.
    /// </summary>
    private static object Sql(string dbPath, string sql, params object[] values)
    {
        // Pooling is off, so each call's connection is closed on dispose and keeps no handle on
        // the file between calls.
        using var connection = new SqliteConnection($"Data Source={dbPath};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("$p" + i, values[i]);
        return command.ExecuteScalar() is { } value and not DBNull ? value : null;
    }

    /// <summary>
    /// Reads a store-wide setting (StoreId 0) by its lower-case name, or null when the row is
    /// absent.
    /// </summary>
    private static string Setting(string dbPath, string name) =>
        (string)Sql(dbPath, "select Value from Setting where Name = $p0 and StoreId = 0", name);

    /// <summary>
    /// Looks up a resource's text by case-insensitive key in any language. When no row exists it
    /// returns the key itself.
    /// </summary>
    private string Resource(string key) =>
        (string)Sql(host.DbPath, "select ResourceValue from LocaleStringResource where lower(ResourceName) = lower($p0)", key) ?? key;

    // After a test that starts hosts of its own, the shared host is the program's current one again.
    private void Restore()
    {
        EngineContext.Create(host.Services);
        DatabaseInitializer.EnsureCreated(host.Services);
        using var scope = host.Services.CreateScope();
        // Blocks on the async install, because Restore runs from synchronous finally blocks.
        PluginHost.InstallPendingAsync(scope.ServiceProvider).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Creates a registered customer through the plug-in's create endpoint and fails the test at
    /// once if the reply lacks success. With withAddress it also saves a billing address in country
    /// 1, state 1; the tests that calculate shipping or check out ask for this.
    /// </summary>
    private static int NewCustomer(Browser admin, string email, bool withAddress = false)
    {
        var created = admin.PostJson("/Admin/PhoneOrder/CustomerCreate", new Dictionary<string, string>
        {
            ["NewCustomer.Email"] = email, ["NewCustomer.FirstName"] = "Ann", ["NewCustomer.LastName"] = "Test"
        });
        Assert.True((bool)created["success"], created.ToString());
        var customerId = (int)created["customerId"];
        if (withAddress)
            Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/AddressSave", new Dictionary<string, string>
            {
                ["CustomerId"] = customerId.ToString(), ["AddressType"] = "billing", ["Address.FirstName"] = "Ann", ["Address.LastName"] = "Test",
                ["Address.Email"] = email, ["Address.CountryId"] = "1", ["Address.StateProvinceId"] = "1", ["Address.City"] = "New York",
                ["Address.Address1"] = "1 Main St", ["Address.ZipPostalCode"] = "10001", ["Address.PhoneNumber"] = "555 0100"
            })["success"]);
        return customerId;
    }

    /// <summary>
    /// Builds a new address on each call from the name and a 32-hex-digit Guid, so customers
    /// created in the shared database do not clash with earlier ones.
    /// </summary>
    private static string Email(string name) => $"{name}-{Guid.NewGuid():N}@example.com";

    // The configuration page's form as a browser would post it.
    private static Dictionary<string, string> FormOf(string html)
    {
        // Keys are field names, and every value is a string as it would appear in a posted form.
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(html, "<input [^>]*>"))
        {
            // Reads a double-quoted attribute that follows a space and HTML-decodes it. Returns
            // null when the attribute is missing.
            string Attr(string name) => Regex.Match(input.Value, $" {name}=\"([^\"]*)\"") is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
            // The first input with a given name wins, so a checkbox followed by a hidden input of
            // the same name keeps the checkbox's state. A checkbox yields "true" or "false" from
            // its checked attribute, not from its value. Any other input yields its value, or an
            // empty string when it has none.
            if (Attr("name") is { } name && !form.ContainsKey(name))
                form[name] = Attr("type") == "checkbox" ? (input.Value.Contains("checked=\"checked\"") ? "true" : "false") : Attr("value") ?? "";
        }
        // a list posts its selected option; one that lets a single choice, with none selected, its first
        foreach (Match select in Regex.Matches(html, "<select([^>]*) name=\"([^\"]+)\"([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            // Groups 1 and 3 are the attributes around name, group 2 is the name and group 4 is
            // the inner HTML. An option counts as selected only when selected="selected" comes
            // right before value.
            var options = Regex.Matches(select.Groups[4].Value, "<option (selected=\"selected\" )?value=\"([^\"]*)\"");
            var single = !(select.Groups[1].Value + select.Groups[3].Value).Contains("multiple");
            // A selected option wins. Otherwise a single-choice list falls back to its first
            // option, while a multiple list with nothing selected adds no key. Lists are read
            // after inputs and overwrite any input of the same name.
            if ((options.FirstOrDefault(o => o.Groups[1].Success) ?? (single ? options.FirstOrDefault() : null)) is { } option)
                form[select.Groups[2].Value] = option.Groups[2].Value;
        }
        return form;
    }

    /// <summary>
    /// Takes the first link on the plug-in list whose text is Configure. new Uri needs the href to
    /// be absolute, and only the path and query are kept for the Browser calls.
    /// </summary>
    private static string ConfigureUrl(Browser admin) =>
        new Uri(WebUtility.HtmlDecode(Regex.Match(admin.Get("/Admin/Plugin/List"), "href=\"([^\"]+)\">Configure<").Groups[1].Value)).PathAndQuery;

    /// <summary>
    /// Changes one field of the current configuration form and saves it. A redirect means the post
    /// was accepted, and reading the form again must show the new value. Checkbox fields must be
    /// given as lower-case "true" or "false", because that is how FormOf reads them back.
    /// </summary>
    private static void Configure(Browser admin, string name, string value)
    {
        var url = ConfigureUrl(admin);
        var form = FormOf(admin.Get(url));
        form[name] = value;
        Assert.Equal(HttpStatusCode.Redirect, admin.Post(url, form).StatusCode);
        Assert.Equal(value, FormOf(admin.Get(url))[name]);
    }

    /// <summary>
    /// System names of the admin menu items in page order, so tests can check both presence and
    /// position.
    /// </summary>
    private static List<string> Menu(string html) =>
        Regex.Matches(html, "data-system-name=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Checks the install artefacts in the expected direction. These are both tables, version 104,
    /// the pay-by-admin default, the installedplugins entry, the active widget, the permission
    /// mapped to Administrators, the message template, the licence resource and the other
    /// resources, the menu item, and Configure instead of Install on the plug-in list. With
    /// installed false, each one must be gone.
    /// </summary>
    private static void AssertInstalled(StoreHost store, Browser admin, bool installed)
    {
        var db = store.DbPath;
        Assert.Equal(installed ? 2L : 0L, Sql(db, "select count(*) from sqlite_master where type = 'table' and name in ('PhoneOrder', 'PhoneOrderItemPrice')"));
        Assert.Equal(installed ? "104" : null, Setting(db, "phoneandmanualorderssettings.version"));
        Assert.Equal(installed ? "True" : null, Setting(db, "phoneandmanualorderssettings.allowpaybyadmin"));
        // A missing setting gives null == true, which is false, and that matches the uninstalled
        // case.
        Assert.Equal(installed, Setting(db, "installedplugins")?.Contains(SystemName + ":104") == true);
        // An absent widget list becomes an empty string, and splitting it gives one empty entry
        // that cannot equal the system name.
        Assert.Equal(installed, (Setting(db, "widgetsettings.activewidgetsystemnames") ?? "").Split(',').Contains(SystemName));
        Assert.Equal(installed ? 1L : 0L, Sql(db, "select count(*) from PermissionRecord p join PermissionRecordCustomerRoleMapping m on m.PermissionRecordId = p.Id " +
            "join CustomerRole r on r.Id = m.CustomerRoleId where p.SystemName = $p0 and r.SystemName = 'Administrators'", Permission));
        Assert.Equal(installed ? 1L : 0L, Sql(db, "select count(*) from MessageTemplate where Name = 'PhoneAndManualOrders.PaymentLink'"));
        Assert.Equal(installed ? 1L : 0L, Sql(db, "select count(*) from LocaleStringResource where ResourceName = $p0", Unregistered));
        Assert.Equal(installed, (long)Sql(db, "select count(*) from LocaleStringResource where ResourceName like 'MelveVo.%' or ResourceName like '%PhoneAndManualOrders%'") > 0);
        Assert.Equal(installed, Menu(admin.Get("/Admin")).Contains("MelveVo.PhoneAndManualOrders.Create"));
        var list = admin.Get("/Admin/Plugin/List");
        Assert.Equal(installed, list.Contains(">Configure<"));
        Assert.Equal(!installed, list.Contains(">Install</button>"));
    }

    [Fact]
    public void Install_on_a_new_database_uninstall_for_good_and_install_again()
    {
        // Two private hosts leave the shared one untouched. The first starts installed and is
        // uninstalled, and its database file is then copied to the second to act as a restart.
        var store = new StoreHost();
        var restarted = new StoreHost();
        try
        {
            var admin = store.Browser(Browser.Admin);
            AssertInstalled(store, admin, true);
            const string john = "john.smith@example.com";
            // Looks up the seeded customer's id. A price override goes into that cart before
            // uninstalling, so the later checkout runs with the plug-in's leftover data in place.
            var johnId = (long)Sql(store.DbPath, "select Id from Customer where Email = $p0", john);
            Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId = johnId, productId = 1, quantity = 1, unitPrice = "7.25" })["success"]);

            admin.UseTokenFrom("/Admin/Plugin/List");
            // A redirect is the accepted uninstall. After it the artefacts must be gone, the
            // licence warning absent and the create page must answer 404.
            Assert.Equal(HttpStatusCode.Redirect, admin.Post("/Admin/Plugin/Uninstall", new { systemName = SystemName }).StatusCode);
            AssertInstalled(store, admin, false);
            Assert.DoesNotContain(Unregistered, admin.Get("/Admin/Common/Warnings"));
            admin.Get("/Admin/PhoneOrder/Create", HttpStatusCode.NotFound);

            // the uninstalled plug-in's handlers no longer run: John's shop checkout goes through
            var customer = store.Browser(john);
            customer.Get("/cart");
            var placed = customer.Post("/ShoppingCart/Confirm", new { shippingOption = "Ground" });
            // The order details path comes from the redirect's Location or, when there is none,
            // from the response body.
            Assert.Matches(@"/orderdetails/\d+$", placed.Headers.Location?.ToString() ?? placed.Content.ReadAsStringAsync().Result);

            // a restart over the same database leaves it uninstalled; Install brings it back
            SqliteConnection.ClearAllPools();
            // File.Copy without overwrite throws if the target exists, so the second host's
            // database path must not exist yet here.
            File.Copy(store.DbPath, restarted.DbPath);
            admin = restarted.Browser(Browser.Admin);
            // The second host works over the copied file and must find the plug-in still
            // uninstalled; a posted Install then brings the artefacts back.
            AssertInstalled(restarted, admin, false);
            admin.UseTokenFrom("/Admin/Plugin/List");
            Assert.Equal(HttpStatusCode.Redirect, admin.Post("/Admin/Plugin/Install", new { systemName = SystemName }).StatusCode);
            AssertInstalled(restarted, admin, true);
        }
        finally
        {
            // Both hosts are disposed even when an assertion fails. Restore then makes the shared
            // host current again for the rest of the collection.
            store.Dispose();
            restarted.Dispose();
            Restore();
        }
    }

    /// <summary>
    /// From version 100 the update leaves allowchangeorderdate True. From 102 it keeps the False
    /// written below.
    /// </summary>
    [Theory]
    [InlineData("100", "True")]
    [InlineData("102", "False")]
    public void Start_with_an_older_installed_version_updates_the_settings(string oldVersion, string allowChangeOrderDate)
    {
        var old = new StoreHost();
        var store = new StoreHost();
        try
        {
            // The first Browser call starts the old host with an installed database. Its rows are
            // then rewritten to look like an older install.
            old.Browser();
            Sql(old.DbPath, "update Setting set Value = $p1 where Name = $p0", "phoneandmanualorderssettings.version", oldVersion);
            Sql(old.DbPath, "update Setting set Value = 'False' where Name = $p0", "phoneandmanualorderssettings.allowchangeorderdate");
            Sql(old.DbPath, "update Setting set Value = $p1 where Name = $p0", "installedplugins", SystemName + ":" + oldVersion);
            // With the licence resource deleted, the update must add it back.
            Sql(old.DbPath, "delete from LocaleStringResource where ResourceName = $p0", Unregistered);
            SqliteConnection.ClearAllPools();
            File.Copy(old.DbPath, store.DbPath);

            // Starting the second host over the copied file runs the update. Afterwards the
            // version and the installedplugins entry read 104 and the resource exists once.
            store.Browser(Browser.Admin);
            Assert.Equal("104", Setting(store.DbPath, "phoneandmanualorderssettings.version"));
            Assert.Equal(allowChangeOrderDate, Setting(store.DbPath, "phoneandmanualorderssettings.allowchangeorderdate"));
            Assert.Equal(SystemName + ":104", Setting(store.DbPath, "installedplugins"));
            Assert.Equal(1L, Sql(store.DbPath, "select count(*) from LocaleStringResource where ResourceName = $p0", Unregistered));
        }
        finally
        {
            old.Dispose();
            store.Dispose();
            Restore();
        }
    }

    [Fact]
    public void Configuration_page_from_the_plugin_list_saves_what_PayByAdmin_reads()
    {
        var admin = host.Browser(Browser.Admin);
        // A customer id for PayByAdmin to act on.
        var customerId = NewCustomer(admin, Email("config"));
        // The expected refusal text, read from the resource table, or the key itself when no row
        // exists.
        var deactivated = Resource("PhoneAndManualOrders.Payment.FormConfig.PayByAdmin.Deactivated");
        try
        {
            // With the option off, PayByAdmin answers success false with the deactivated message
            // as its first error. finally turns the option back on even if an assertion fails.
            Configure(admin, "AllowPayByAdmin", "false");
            var refused = admin.PostJson("/Admin/PhoneOrder/PayByAdmin", new { customerId });
            Assert.False((bool)refused["success"]);
            Assert.Equal(deactivated, (string)refused["errors"][0]);
        }
        finally
        {
            Configure(admin, "AllowPayByAdmin", "true");
        }
        // With the option on again, the reply must not carry that message, whatever else it says.
        var reply = admin.PostJson("/Admin/PhoneOrder/PayByAdmin", new { customerId });
        Assert.DoesNotContain(deactivated, reply.ToString());
        Assert.Equal("0", Setting(host.DbPath, "phoneandmanualorderssettings.defaultcountryid")); // the empty choice is posted back

        // a form that fails to bind shows the page again with the errors and saves nothing
        var url = ConfigureUrl(admin);
        // The lifetime before the bad post, to show afterwards that it is unchanged.
        var lifetime = Setting(host.DbPath, "phoneandmanualorderssettings.paymentlinklifetimehours");
        var form = FormOf(admin.Get(url));
        form["PaymentLinkLifetimeHours"] = "abc";
        // A valid change sent with the invalid one must not be saved either, because the whole
        // form is refused.
        form["AllowPayByAdmin"] = "false";
        var invalid = admin.Post(url, form);
        // The refusal is a 200 page instead of a redirect. The model error text is matched after
        // decoding the HTML.
        Assert.Equal(HttpStatusCode.OK, invalid.StatusCode);
        Assert.Contains("The value 'abc' is not valid", WebUtility.HtmlDecode(invalid.Content.ReadAsStringAsync().Result));
        Assert.Equal(lifetime, Setting(host.DbPath, "phoneandmanualorderssettings.paymentlinklifetimehours"));
        Assert.Equal("True", Setting(host.DbPath, "phoneandmanualorderssettings.allowpaybyadmin"));
    }

    [Fact]
    public void Admin_menu_shows_the_plugin_items_by_the_users_rights()
    {
        var admin = host.Browser(Browser.Admin);
        var menu = Menu(admin.Get("/Admin"));
        // The plug-in's Create and List items must be the two entries right after Orders, and its
        // Settings item must lie between Third party plugins and Configuration.
        var orders = menu.IndexOf("Orders");
        Assert.Equal(["MelveVo.PhoneAndManualOrders.Create", "MelveVo.PhoneAndManualOrders.List"], menu.Skip(orders + 1).Take(2));
        Assert.Contains("MelveVo.PhoneAndManualOrders.Settings", menu.SkipWhile(n => n != "Third party plugins").TakeWhile(n => n != "Configuration"));

        // a staff member who may enter the admin area, without the plug-in's permission
        var email = Email("staff");
        var customerId = NewCustomer(admin, email);
        var db = host.DbPath;
        // A new role named after the unique email. The second statement returns its id through
        // last_insert_rowid.
        var roleId = (long)Sql(db, "insert into CustomerRole (Name, SystemName, Active, IsSystemRole, OverrideTaxDisplayType, DefaultTaxDisplayTypeId) " +
            "values ($p0, $p0, 1, 0, 0, 0); select last_insert_rowid()", email);
        Sql(db, "insert into CustomerCustomerRoleMapping (CustomerId, CustomerRoleId) values ($p0, $p1)", customerId, roleId);
        // Maps a permission to the role by looking it up by system name. A name with no
        // PermissionRecord row inserts nothing.
        void Grant(string permission) => Sql(db, "insert into PermissionRecordCustomerRoleMapping (PermissionRecordId, CustomerRoleId) " +
            "select Id, $p1 from PermissionRecord where SystemName = $p0", permission, roleId);
        Grant("AccessAdminPanel");
        // The same staff browser is reused after each grant, and the menu picks up rights added to
        // the role without a new login.
        var staff = host.Browser(email);
        menu = Menu(staff.Get("/Admin"));
        Assert.Contains("Orders", menu);
        // With only admin panel access, Orders shows but no MelveVo item does.
        Assert.DoesNotContain(menu, n => n.StartsWith("MelveVo."));

        // The settings right alone brings the Settings item but not Create. Create appears only
        // after the plug-in's own permission is granted.
        Grant("ManageSettings");
        menu = Menu(staff.Get("/Admin"));
        Assert.Contains("MelveVo.PhoneAndManualOrders.Settings", menu);
        Assert.DoesNotContain("MelveVo.PhoneAndManualOrders.Create", menu);

        Grant(Permission);
        Assert.Contains("MelveVo.PhoneAndManualOrders.Create", Menu(staff.Get("/Admin")));
    }

    [Fact]
    public void Widget_buttons_open_the_create_page()
    {
        var admin = host.Browser(Browser.Admin);
        var email = Email("widget");
        var customerId = NewCustomer(admin, email);
        // Reads the href of the first button link directly inside the div with the given id, and
        // decodes it.
        string Button(string html, string zone) =>
            WebUtility.HtmlDecode(Regex.Match(html, $"<div id=\"{zone}\">\\s*<a class=\"button\" href=\"([^\"]+)\"").Groups[1].Value);

        // On a customer's edit page the button carries that customer's id, and the create page it
        // opens shows the customer's email.
        var href = Button(admin.Get($"/Admin/Customer/Edit/{customerId}"), "customer-buttons");
        Assert.Equal($"/Admin/PhoneOrder/Create?customerId={customerId}", href);
        Assert.Contains(email, admin.Get(href));

        // On the order list the button has no customer, so the page it opens does not show this
        // customer's email.
        href = Button(admin.Get("/Admin/Order/List"), "order-list-buttons");
        Assert.Equal("/Admin/PhoneOrder/Create", href);
        Assert.DoesNotContain(email, admin.Get(href));
    }

    [Fact]
    public void Warnings_page_shows_the_licence_message_for_the_serial_number()
    {
        var admin = host.Browser(Browser.Admin);
        // With an empty serial number, the warnings page shows the unregistered message.
        Assert.Contains(Resource(Unregistered), admin.Get("/Admin/Common/Warnings"));
        try
        {
            // With this serial number stored, the bad-serial text replaces the unregistered one.
            // finally clears the field again.
            Configure(admin, "SerialNumber", "PMO-0000-BAD");
            var warnings = admin.Get("/Admin/Common/Warnings");
            Assert.Contains(Resource("MelveVo.PhoneAndManualOrders.Licence.BadSerialNumber"), warnings);
            Assert.DoesNotContain(Resource(Unregistered), warnings);
        }
        finally
        {
            Configure(admin, "SerialNumber", "");
        }
    }

    [Fact]
    public void Price_override_sets_the_shop_cart_price_and_goes_with_its_item()
    {
        var admin = host.Browser(Browser.Admin);
        var email = Email("override");
        var customerId = NewCustomer(admin, email);
        // A price of 7.25 for three units. The shop cart must show 7.25 each and a line total of 3
        // × 7.25 = 21.75.
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId, productId = 1, quantity = 3, unitPrice = "7.25" })["success"]);
        // The new customer has only this cart item, so the scalar query gives its id.
        var itemId = (long)Sql(host.DbPath, "select Id from ShoppingCartItem where CustomerId = $p0", customerId);

        var cart = host.Browser(email).Get("/cart");
        Assert.Contains("<td>$7.25</td>", cart);
        Assert.Contains("<td>$21.75</td>", cart);
        // One override row is kept for the cart item.
        Assert.Equal(1L, Sql(host.DbPath, "select count(*) from PhoneOrderItemPrice where ShoppingCartItemId = $p0", itemId));

        // Removing the item through the plug-in deletes its override row too.
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/RemoveCartItem", new { customerId, itemId })["success"]);
        Assert.Equal(0L, Sql(host.DbPath, "select count(*) from PhoneOrderItemPrice where ShoppingCartItemId = $p0", itemId));
    }

    [Fact]
    public void Order_placed_in_the_shop_completes_the_open_phone_order()
    {
        var admin = host.Browser(Browser.Admin);
        var email = Email("shop");
        var customerId = NewCustomer(admin, email, withAddress: true);
        // Two products get overrides, the second with attribute combination 1. The billing address
        // saved above is there for checkout.
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId, productId = 1, quantity = 2, unitPrice = "8" })["success"]);
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId, productId = 2, quantity = 1, combinationId = 1, unitPrice = "25" })["success"]);

        var customer = host.Browser(email);
        customer.Get("/cart");
        // The customer checks out in the shop, and the order id is read from the redirect to the
        // order details page.
        var placed = customer.Post("/ShoppingCart/Confirm", new { shippingOption = "Ground" });
        var orderId = int.Parse(Regex.Match(placed.Headers.Location.ToString(), @"orderdetails/(\d+)").Groups[1].Value);

        // Placing the order updates the customer's phone order: its status becomes 30, it stores
        // the shop order's id, and the customer's override rows are removed.
        Assert.Equal(30L, Sql(host.DbPath, "select StatusId from PhoneOrder where CustomerId = $p0", customerId));
        Assert.Equal((long)orderId, Sql(host.DbPath, "select OrderId from PhoneOrder where CustomerId = $p0", customerId));
        Assert.Equal(0L, Sql(host.DbPath, "select count(*) from PhoneOrderItemPrice where CustomerId = $p0", customerId));
        // The admin order page carries a note that lists each overridden line as catalogue price →
        // override price, for example 10.00 → 8.00 for two units.
        var order = WebUtility.HtmlDecode(admin.Get($"/Admin/Order/Edit/{orderId}"));
        Assert.Contains("Order placed by shop", order);
        Assert.Contains("Classic Mug × 2: $10.00 → $8.00", order);
        Assert.Contains("Custom T-Shirt × 1: $27.00 → $25.00", order); // the combination's catalogue price
    }

    [Fact]
    public void Deleting_the_offered_shipping_options_drops_the_offered_pickup_points()
    {
        var admin = host.Browser(Browser.Admin);
        var customerId = NewCustomer(admin, Email("pickup"), withAddress: true);
        // With one product in the cart, CalculateShipping stores one GenericAttribute row of
        // offered pickup points for the customer.
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId, productId = 1, quantity = 1 })["success"]);
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/CalculateShipping", new { customerId })["success"]);
        // Counts the customer's GenericAttribute rows under one key.
        const string count = "select count(*) from GenericAttribute where EntityId = $p0 and KeyGroup = 'Customer' and Key = $p1";
        Assert.Equal(1L, Sql(host.DbPath, count, customerId, "MelveVo.PMO.OfferedPickupPoints"));

        // the host's cart update resets the offered shipping options
        var itemId = (long)Sql(host.DbPath, "select Id from ShoppingCartItem where CustomerId = $p0", customerId);
        // Changing the quantity from 1 to 2 goes through the host's cart update, which clears both
        // the host's offered shipping options and the plug-in's pickup points.
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/UpdateCartItem", new { customerId, itemId, quantity = 2 })["success"]);
        Assert.Equal(0L, Sql(host.DbPath, count, customerId, "OfferedShippingOptions"));
        Assert.Equal(0L, Sql(host.DbPath, count, customerId, "MelveVo.PMO.OfferedPickupPoints"));
    }

    [Fact]
    public void Debug_log_is_written_under_App_Data_when_showDebugInfo_is_on()
    {
        var admin = host.Browser(Browser.Admin);
        var customerId = NewCustomer(admin, Email("debug"));
        var log = Path.Combine(StoreHost.ContentRoot, "App_Data", "PLACEHOLDER_SYSTEM_NAME.log");
        // Reading only from the file's current length onwards ignores lines written before this
        // test.
        var start = File.Exists(log) ? File.ReadAllText(log).Length : 0;
        // Returns what was appended since start, or an empty string when the file does not exist.
        string Log() => File.Exists(log) ? File.ReadAllText(log)[start..] : "";
        var line = $"PhoneOrder.AddProduct: CustomerId={customerId}, ProductId=1, CombinationId=0, Quantity=4";

        // Both posts add the same product and quantity and so would log the same line. Its absence
        // after this first post shows that the line found later came from the second post.
        admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId, productId = 1, quantity = 4 });
        Assert.DoesNotContain(line, Log());
        try
        {
            // Turning showDebugInfo on makes the next call write the line. finally turns it off
            // again.
            Configure(admin, "showDebugInfo", "true");
            admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId, productId = 1, quantity = 4 });
            Assert.Contains(line, Log());
        }
        finally
        {
            Configure(admin, "showDebugInfo", "false");
        }
    }
}
