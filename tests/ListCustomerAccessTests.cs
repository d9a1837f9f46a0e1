/*
 * Exercises the phone-order admin endpoints through one admin Browser against the shared host. It
 * covers listing, paging and cancelling phone orders, the create page and its per-store carts,
 * customer search and creation, currency and language choice, and refusal for a user without the
 * plug-in permission. Requests are built from anonymous objects by Form and checked for success by
 * Ok, and their HTML fragments are flattened by Text for comparison. When a test needs data the
 * endpoints cannot make, Arrange writes it through the host's repositories in a service scope, and
 * the test undoes it in a finally block.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Data;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

/// <summary>Jobs 1-5 and 27: phone-order list and cancel, create page and store links, customer search and creation, order language and currency, access.</summary>
[Collection("host")]
public class ListCustomerAccessTests(StoreHost host)
{
    private const string Po = "/Admin/PhoneOrder/";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own admin Browser.
    /// </summary>
    private readonly Browser _admin = host.Browser(Browser.Admin);

    /// <summary>
    /// The prefix plus the first 10 hex digits of a new Guid.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Turns an anonymous object into form fields. A double underscore becomes a dot, so
    /// NewCustomer__Email posts as NewCustomer.Email. Values are formatted with the invariant
    /// culture, so true posts as "True".
    /// </summary>
    private static Dictionary<string, string> Form(object values) =>
        values.GetType().GetProperties().ToDictionary(p => p.Name.Replace("__", "."), p => Convert.ToString(p.GetValue(values), System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// Posts to CustomerCreate with an optional query such as ?storeId=2, and returns the JSON
    /// reply without checking it.
    /// </summary>
    private JObject CreateCustomer(object values, string query = "") => _admin.PostJson(Po + "CustomerCreate" + query, Form(values));

    /// <summary>
    /// Creates a registered customer with a unique email and returns its id and email, failing at
    /// once if creation fails.
    /// </summary>
    private (int Id, string Email) NewCustomer(string firstName = "Ann", string lastName = "Lee")
    {
        var email = Unique("j15-") + "@example.com";
        var created = CreateCustomer(new { NewCustomer__Email = email, NewCustomer__FirstName = firstName, NewCustomer__LastName = lastName });
        Assert.True((bool)created["success"], created.ToString());
        return ((int)created["customerId"], email);
    }

    /// <summary>
    /// Posts the action with customerId added, which overrides any customerId in values. Asserts
    /// success with the action name and the reply in the failure message.
    /// </summary>
    private JObject Ok(string action, int customerId, object values = null, string query = "")
    {
        var form = values == null ? new Dictionary<string, string>() : Form(values);
        form["customerId"] = customerId.ToString();
        var json = _admin.PostJson(Po + action + query, form);
        Assert.True((bool)json["success"], $"{action}: {json}");
        return json;
    }

    /// <summary>
    /// Flattens HTML to text: tags become spaces, whitespace runs collapse to one space, entities
    /// are decoded and the ends are trimmed. For example "&lt;b&gt;Main&lt;/b&gt;
    /// &lt;i&gt;store&lt;/i&gt;" becomes "Main store".
    /// </summary>
    private static string Text(string html) => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", "<[^>]+>", " "), @"\s+", " ")).Trim();

    /// <summary>
    /// The rows of one list page, taken from the Data array of the JSON reply.
    /// </summary>
    private JArray List(object filters) => (JArray)_admin.PostJson(Po + "PhoneOrderList", filters)["Data"];

    /// <summary>
    /// Runs async work against a fresh service scope and waits for it, for setup and cleanup the
    /// admin pages do not offer. The scope is disposed once the task has completed.
    /// </summary>
    private T Arrange<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = host.Services.CreateScope();
        return action(scope.ServiceProvider).GetAwaiter().GetResult();
    }

    [Fact]
    public void Phone_order_list_filters_pages_and_cancels_drafts_and_awaiting_payment()
    {
        // The list page's status filter offers value 20 as Awaiting payment, the status the
        // payment-link order reaches below.
        Assert.Contains("<option value=\"20\">Awaiting payment</option>", _admin.Get(Po + "List"));

        var (draftId, draftEmail) = NewCustomer("Dora", "Draft");
        // An override of 8.50 for two units. The cart shows it beside the 10.00 catalogue price,
        // with 2 × 8.50 = 17.00.
        var cart = (string)Ok("AddProduct", draftId, new { productId = 1, quantity = 2, combinationId = 0, unitPrice = "8.50" })["html"]["cart"];
        Assert.Contains("× $8.50 New unit price USD (catalog price $10.00) reset = $17.00", Text(cart));
        // The cart item's id from its hidden input, used again after cancelling.
        var itemId = Regex.Match(cart, "name=\"itemId\" value=\"(\\d+)\"").Groups[1].Value;
        var (linkId, linkEmail) = NewCustomer("Lina", "Link");
        // This customer goes through to a sent payment link: product 3 with a customer-entered
        // price of 42, a billing address and a payment method.
        Ok("AddProduct", linkId, new { productId = 3, quantity = 1, combinationId = 0, customerEnteredPrice = "42" });
        Ok("AddressSave", linkId, new
        {
            AddressType = "billing", Address__Id = 0, Address__FirstName = "Lina", Address__LastName = "Link", Address__Email = linkEmail,
            Address__CountryId = 1, Address__StateProvinceId = 1, Address__City = "Albany", Address__Address1 = "1 Oak St", Address__ZipPostalCode = "12207", Address__PhoneNumber = "556"
        });
        Ok("SelectPaymentMethod", linkId, new { systemName = "Payments.CheckMoneyOrder" });
        var paymentUrl = (string)Ok("SendPaymentLink", linkId, new { adminComment = "" })["paymentUrl"];

        // Each search email belongs to one customer, so Single checks that the filter returns
        // exactly that row.
        var draft = List(new { SearchEmail = draftEmail, Start = 0, Length = 15, Draw = 1 }).Single();
        Assert.Equal(("Dora Draft (" + draftEmail + ")", "Draft", true), ((string)draft["CustomerInfo"], (string)draft["Status"], (bool)draft["IsOpen"]));
        // Filtering by status 20 finds the link order with its 42.00 total and the URL that
        // SendPaymentLink returned. Status 10 and an unknown email give nothing.
        var awaiting = List(new { SearchEmail = linkEmail, SearchStatusId = 20, Start = 0, Length = 15, Draw = 1 }).Single();
        Assert.Equal(("Awaiting payment", "Payment link", "Check / Money Order", "$42.00", paymentUrl),
            ((string)awaiting["Status"], (string)awaiting["PaymentMode"], (string)awaiting["PaymentMethod"], (string)awaiting["OrderTotal"], (string)awaiting["PaymentUrl"]));
        Assert.Empty(List(new { SearchEmail = linkEmail, SearchStatusId = 10, Start = 0, Length = 15, Draw = 1 }));
        Assert.Empty(List(new { SearchEmail = "nobody-" + linkEmail, Start = 0, Length = 15, Draw = 1 }));
        // The guest has no email, so it is found among all status-10 rows on one large page, and
        // it shows as its name plus (Guest).
        var guestId = (int)CreateCustomer(new { NewCustomer__AsGuest = true, NewCustomer__FirstName = "Gus", NewCustomer__LastName = "Guestly" })["customerId"];
        Ok("AddProduct", guestId, new { productId = 1, quantity = 1, combinationId = 0 });
        var guest = List(new { SearchStatusId = 10, Start = 0, Length = 1000, Draw = 1 }).Single(r => (int)r["CustomerId"] == guestId);
        Assert.Equal("Gus Guestly (Guest)", (string)guest["CustomerInfo"]);

        // Cancels both open orders. The link's page then reports it unavailable, a second cancel
        // of the same draft is refused, and id 0 is not found.
        Assert.True((bool)_admin.PostJson(Po + "CancelPhoneOrder", new { id = (int)draft["Id"] })["success"]);
        Assert.True((bool)_admin.PostJson(Po + "CancelPhoneOrder", new { id = (int)awaiting["Id"] })["success"]);
        Assert.Contains("This payment link is not available.", _admin.Get(new Uri(paymentUrl).AbsolutePath));
        var again = _admin.PostJson(Po + "CancelPhoneOrder", new { id = (int)draft["Id"] });
        Assert.Equal("The phone order cannot be changed in its current state.", (string)again["errors"].Single());
        Assert.Equal("Order not found", (string)_admin.PostJson(Po + "CancelPhoneOrder", new { id = 0 })["errors"].Single());

        // An empty unitPrice drops the override back to the 10.00 catalogue price, so 2 × 10.00 =
        // 20.00. This cart change opens a new draft, so the customer now has two orders.
        Assert.Contains("× $10.00 New unit price USD = $20.00", Text((string)Ok("UpdateCartItem", draftId, new { itemId, quantity = 2, unitPrice = "" })["html"]["cart"]));
        // With page size 1, the first page holds the new draft and the second holds the cancelled
        // one, no longer open.
        var first = _admin.PostJson(Po + "PhoneOrderList", new { SearchEmail = draftEmail, Start = 0, Length = 1, Draw = 1 });
        Assert.Equal((2, "Draft"), ((int)first["RecordsTotal"], (string)first["Data"].Single()["Status"]));
        var second = List(new { SearchEmail = draftEmail, Start = 1, Length = 1, Draw = 1 }).Single();
        Assert.Equal(((int)draft["Id"], "Cancelled", false), ((int)second["Id"], (string)second["Status"], (bool)second["IsOpen"]));
    }

    [Fact]
    public void Create_page_without_a_customer_and_store_links_switch_the_store()
    {
        // Without a customer, the create page offers search and the new-customer form. An unknown
        // id shows the not-found message.
        var empty = _admin.Get(Po + "Create");
        Assert.Contains("data-po=\"CustomerSearch\"", empty);
        Assert.Contains("name=\"NewCustomer.Email\"", empty);
        Assert.Contains("The customer was not found.", _admin.Get(Po + "Create?customerId=999999"));

        var email = Unique("j15s-") + "@example.com";
        // storeId in the query carries into the redirect URL and puts the cart item in store 2.
        var created = CreateCustomer(new { NewCustomer__Email = email, NewCustomer__FirstName = "Stu" }, "?storeId=2");
        var id = (int)created["customerId"];
        Assert.Equal($"{Po}Create?customerId={id}&storeId=2", (string)created["redirectUrl"]);
        Ok("AddProduct", id, new { productId = 1, quantity = 3, combinationId = 0 }, "?storeId=2");

        // Store 2's page names it in bold, links to the main store and shows 3 × 10.00 = 30.00.
        // The main store's page for the same customer shows an empty cart, so carts are kept per
        // store.
        var second = _admin.Get($"{Po}Create?customerId={id}&storeId=2");
        Assert.Contains("<b>Second store</b>", second);
        Assert.Contains($"<a href=\"?customerId={id}&storeId=1\">Main store</a>", second);
        Assert.Contains("Classic Mug MUG-1", Text(second));
        Assert.Contains("× $10.00 New unit price USD = $30.00", Text(second));
        var main = _admin.Get($"{Po}Create?customerId={id}");
        Assert.Contains("<b>Main store</b>", main);
        Assert.Contains("The cart is empty.", Text(main));
        // The list row records the store the order was taken in.
        Assert.Equal(2, (int)List(new { SearchEmail = email, Start = 0, Length = 15, Draw = 1 }).Single()["StoreId"]);
    }

    [Fact]
    public void CustomerSearch_finds_by_email_name_phone_and_company()
    {
        // The tag makes each search term unique to this customer.
        var tag = Unique("");
        var email = $"find-{tag}@example.com";
        var id = (int)CreateCustomer(new
        {
            NewCustomer__Email = email, NewCustomer__FirstName = "Fay" + tag, NewCustomer__LastName = "Finch",
            NewCustomer__Phone = "+1 555 " + tag, NewCustomer__Company = "Finch Works " + tag
        })["customerId"];

        // The email in upper case, the first name in lower case, a phone fragment and a company
        // fragment each find the one customer. Its label is first plus last name.
        foreach (var term in new[] { email.ToUpperInvariant(), "fay" + tag, "555 " + tag, "Works " + tag })
        {
            var found = JArray.Parse(_admin.Get($"{Po}CustomerSearch?term={Uri.EscapeDataString(term)}")).Single();
            Assert.Equal((id, $"Fay{tag} Finch", email, "+1 555 " + tag, "Finch Works " + tag),
                ((int)found["id"], (string)found["label"], (string)found["email"], (string)found["phone"], (string)found["company"]));
        }
        // A one-letter term returns no results.
        Assert.Empty(JArray.Parse(_admin.Get($"{Po}CustomerSearch?term=F")));

        // A guest's label is only the first name here, and its email field reads Guest.
        var guestId = (int)CreateCustomer(new { NewCustomer__AsGuest = true, NewCustomer__FirstName = "Gus" + tag })["customerId"];
        var guest = JArray.Parse(_admin.Get($"{Po}CustomerSearch?term=Gus{tag}")).Single();
        Assert.Equal((guestId, "Gus" + tag, "Guest"), ((int)guest["id"], (string)guest["label"], (string)guest["email"]));
    }

    [Fact]
    public void CustomerCreate_registers_or_adds_a_guest_and_refuses_bad_or_taken_emails()
    {
        var (id, email) = NewCustomer("Rita", "Reg");
        // The create page shows the new customer's name, email, role and order count.
        var registered = Text(_admin.Get($"{Po}Create?customerId={id}"));
        Assert.Contains($"Rita Reg {email}", registered);
        Assert.Contains("Registered; orders: 0", registered);

        // A guest can be created with an empty email. The page shows (guest), the phone and the
        // Guests role.
        var guest = CreateCustomer(new { NewCustomer__AsGuest = true, NewCustomer__Email = "", NewCustomer__FirstName = "Gil", NewCustomer__LastName = "Guest", NewCustomer__Phone = "777" });
        Assert.Contains("Gil Guest (guest) 777 Guests; orders: 0", Text(_admin.Get($"{Po}Create?customerId={(int)guest["customerId"]}")));

        string Error(object values) => (string)CreateCustomer(values)["errors"].Single();
        // A registered email with a leading space and in upper case still counts as taken.
        Assert.Equal("The e-mail is already registered.", Error(new { NewCustomer__Email = " " + email.ToUpperInvariant() }));
        // A malformed email and an empty one are both refused with the same message.
        Assert.Equal("A valid e-mail is required.", Error(new { NewCustomer__Email = "bad", NewCustomer__FirstName = "Bo" }));
        Assert.Equal("A valid e-mail is required.", Error(new { NewCustomer__Email = "" }));

        var setting = "ordersettings.anonymouscheckoutallowed";
        // Turns guest checkout off through the settings repository, so the guest creation below
        // must be refused. finally sets it back to True.
        Arrange(async s => { var r = s.GetRequiredService<IRepository<Setting>>(); var row = r.Table.First(x => x.Name == setting); row.Value = "False"; await r.UpdateAsync(row); return 0; });
        try
        {
            Assert.Equal("Guest customers are not allowed: guest checkout is off.", Error(new { NewCustomer__AsGuest = true, NewCustomer__FirstName = "No" }));
        }
        finally
        {
            Arrange(async s => { var r = s.GetRequiredService<IRepository<Setting>>(); var row = r.Table.First(x => x.Name == setting); row.Value = "True"; await r.UpdateAsync(row); return 0; });
        }
    }

    [Fact]
    public void Language_and_currency_give_the_panels_in_the_chosen_ones()
    {
        var (id, _) = NewCustomer();
        // Two units at 10.00 give a 20.00 subtotal in the default currency.
        Assert.Contains("Subtotal $20.00", Text((string)Ok("AddProduct", id, new { productId = 1, quantity = 2, combinationId = 0 })["html"]["totals"]));

        // Currency 2 shows 10.00 USD as 9,00 € each and 18,00 € for two units, with comma
        // decimals.
        var euro = Ok("SetCurrency", id, new { currencyId = 2 });
        Assert.Contains("Classic Mug MUG-1", Text((string)euro["html"]["cart"]));
        Assert.Contains("× 9,00 € New unit price EUR = 18,00 €", Text((string)euro["html"]["cart"]));
        Assert.Contains("Subtotal 18,00 € Shipping Tax 0,00 €", Text((string)euro["html"]["totals"]));
        // The chosen currency shows as selected on the main store's page, while store 2's page
        // still selects USD.
        Assert.Contains("<option value=\"2\" selected=\"selected\">EUR - Euro", _admin.Get($"{Po}Create?customerId={id}"));
        Assert.Contains("<option value=\"1\" selected=\"selected\">USD - US Dollar", _admin.Get($"{Po}Create?customerId={id}&storeId=2"));
        // An unknown currency id is refused, and the returned totals still read in euros, so the
        // earlier choice stands.
        var unknown = _admin.PostJson(Po + "SetCurrency", new { customerId = id, currencyId = 99 });
        Assert.Equal("The currency is not available.", (string)unknown["errors"].Single());
        Assert.Contains("Subtotal 18,00 €", Text((string)unknown["html"]["totals"]));

        // Adds a German language whose default currency is 2, one translated resource and a
        // translated name for product 1. The rows are returned so finally can delete them.
        var (languageId, rows) = Arrange(async s =>
        {
            var language = new Language { Name = "Deutsch", LanguageCulture = "de-DE", UniqueSeoCode = "de", DefaultCurrencyId = 2, Published = true, DisplayOrder = 9 };
            await s.GetRequiredService<IRepository<Language>>().InsertAsync(language);
            var text = new LocaleStringResource { LanguageId = language.Id, ResourceName = "PhoneOrders.Products.Price.Excl", ResourceValue = "Preise ohne Steuer" };
            await s.GetRequiredService<IRepository<LocaleStringResource>>().InsertAsync(text);
            var name = new LocalizedProperty { EntityId = 1, LanguageId = language.Id, LocaleKeyGroup = "Product", LocaleKey = "Name", LocaleValue = "Klassische Tasse" };
            await s.GetRequiredService<IRepository<LocalizedProperty>>().InsertAsync(name);
            return (language.Id, (text, name));
        });
        try
        {
            // Switching language translates the cart's label and product name, while the prices
            // stay in euros.
            var german = Text((string)Ok("SetLanguage", id, new { languageId })["html"]["cart"]);
            Assert.Contains("Preise ohne Steuer Klassische Tasse MUG-1", german);
            Assert.Contains("= 18,00 €", german);
            Assert.Contains($"<option selected=\"selected\" value=\"{languageId}\">Deutsch</option>", _admin.Get($"{Po}Create?customerId={id}"));
            // An unknown language id is refused. Choosing language 1 again brings back the English
            // product name.
            var missing = _admin.PostJson(Po + "SetLanguage", new { customerId = id, languageId = 99 });
            Assert.Equal("The language is not available.", (string)missing["errors"].Single());
            Assert.Contains("Classic Mug", Text((string)Ok("SetLanguage", id, new { languageId = 1 })["html"]["cart"]));
        }
        finally
        {
            // Removes the two translations before the language itself.
            Arrange(async s =>
            {
                await s.GetRequiredService<IRepository<LocaleStringResource>>().DeleteAsync(rows.text);
                await s.GetRequiredService<IRepository<LocalizedProperty>>().DeleteAsync(rows.name);
                var languages = s.GetRequiredService<IRepository<Language>>();
                await languages.DeleteAsync(languages.Table.First(l => l.Id == languageId));
                return 0;
            });
        }
    }

    [Fact]
    public void A_user_without_the_permission_gets_access_denied_or_the_error_json()
    {
        // An admin first makes a draft for a new customer, so there is an order for the staff user
        // to try to cancel.
        var (customerId, customerEmail) = NewCustomer();
        Ok("AddProduct", customerId, new { productId = 1, quantity = 1, combinationId = 0 });
        var phoneOrderId = (int)List(new { SearchEmail = customerEmail, Start = 0, Length = 15, Draw = 1 }).Single()["Id"];
        var staff = host.Browser("staff@yourstore.com");
        // Send lets the redirect itself be seen. A GET without the permission goes to
        // AccessDenied, with the escaped page path as pageUrl.
        var page = staff.Send(HttpMethod.Get, Po + "Create?customerId=" + customerId);
        Assert.Equal(HttpStatusCode.Redirect, page.StatusCode);
        var denied = page.Headers.Location.OriginalString;
        Assert.Equal("/Admin/Security/AccessDenied?pageUrl=" + Uri.EscapeDataString("/Admin/PhoneOrder/Create?customerId=" + customerId), denied);
        Assert.Contains("Access denied", staff.Get(denied));

        // A POST to a JSON endpoint gets success false with the permission message instead of a
        // redirect, and the draft keeps its status.
        staff.UseTokenFrom(denied);
        var json = staff.PostJson(Po + "CancelPhoneOrder", new { id = phoneOrderId });
        Assert.Equal((false, "You have no permission to take phone orders."), ((bool)json["success"], (string)json["errors"].Single()));
        Assert.Equal("Draft", (string)List(new { SearchEmail = customerEmail, Start = 0, Length = 15, Draw = 1 }).Single()["Status"]);
    }
}
