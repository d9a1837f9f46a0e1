/*
 * Exercises the phone-order checkout end to end against the running host. `NewOrder` drives the
 * admin endpoints to build a fresh customer and cart, then each test places the order, sends a
 * payment link or pays as admin, and visits the public pay and completed pages. Results are
 * checked two ways: on the rendered HTML, and by querying the host's SQLite file directly through
 * `Sql`. Each call gets a unique customer email, so tests sharing the fixture's database can read
 * "the latest row for this customer" without seeing each other's data.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

// Jobs 14-20: place the order, payment link, pay by admin, the public payment pages.
[Collection("host")]
public class PaymentJobsTests(StoreHost host)
{
    // the cart every test builds: 2 x Classic Mug (catalogue 10.00) at an overridden 8.50, "Ground" shipping
    private const int Quantity = 2;
    private const decimal UnitPrice = 8.50m, CataloguePrice = 10.00m;
    /// <summary>
    /// 5.00 + 1.50 × 2 = 8.00.
    /// </summary>
    private static readonly decimal Shipping = 5.00m + 1.50m * Quantity; // seeded base rate + rate per item
    /// <summary>
    /// 8.50 × 2 + 8.00 = 25.00, the total every placed order is expected to show.
    /// </summary>
    private static readonly decimal Total = UnitPrice * Quantity + Shipping;

    /// <summary>
    /// Fixed two decimals in the invariant culture, e.g. 8.5m becomes "8.50", so the expected text
    /// doesn't depend on the machine's culture.
    /// </summary>
    private static string Money(decimal value) => value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns the admin browser too, because it already holds the admin's cookies and antiforgery
    /// token for the follow-up calls.
    /// </summary>
    private (Browser admin, int customerId, string email) NewOrder(bool asGuest = false)
    {
        var admin = host.Browser(Browser.Admin);
        // A GUID keeps the email, and so the customer, unique on the shared database.
        var email = $"pay-{Guid.NewGuid():N}@example.com";
        var created = admin.PostJson("/Admin/PhoneOrder/CustomerCreate", new Dictionary<string, string>
        {
            ["NewCustomer.Email"] = email, ["NewCustomer.FirstName"] = "Paula", ["NewCustomer.LastName"] = "Payer", ["NewCustomer.AsGuest"] = asGuest.ToString()
        });
        // The new customer's id is threaded into every following step.
        var id = (int)created["customerId"];
        // These steps run in this order, each on the cart the previous one left; shipping is
        // calculated only after the billing address is saved.
        var steps = new (string action, Dictionary<string, string> form)[]
        {
            ("AddProduct", new() { ["productId"] = "1", ["quantity"] = Quantity.ToString(), ["unitPrice"] = Money(UnitPrice), ["combinationId"] = "0" }),
            ("AddressSave", new() { ["AddressType"] = "billing", ["Address.FirstName"] = "Paula", ["Address.LastName"] = "Payer", ["Address.Email"] = email,
                ["Address.CountryId"] = "1", ["Address.StateProvinceId"] = "1", ["Address.City"] = "Springfield", ["Address.Address1"] = "7 Elm Street",
                ["Address.ZipPostalCode"] = "10001", ["Address.PhoneNumber"] = "555-0107" }),
            ("CalculateShipping", new()),
            ("SelectShippingOption", new() { ["name"] = "Ground", ["systemName"] = "Shipping.RateByItem", ["isPickupPoint"] = "false" }),
            ("SelectPaymentMethod", new() { ["systemName"] = "Payments.CheckMoneyOrder" })
        };
        foreach (var (action, form) in steps)
        {
            // The AddressSave form takes the key as CustomerId, the other actions as customerId.
            form[action == "AddressSave" ? "CustomerId" : "customerId"] = id.ToString();
            var reply = admin.PostJson("/Admin/PhoneOrder/" + action, form);
            // The failure message names the step and dumps the whole reply.
            Assert.True((bool)reply["success"], $"{action}: {reply}");
        }
        return (admin, id, email);
    }

    /// <summary>
    /// Opens a new connection to the host's database file for each call and runs the statement with
    /// ExecuteScalar. It is also used for INSERT, UPDATE and DELETE, whose result is discarded.
    /// </summary>
    private T Sql<T>(string sql, params (string name, object value)[] parameters)
    {
        using var connection = new SqliteConnection($"Data Source={host.DbPath}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        var result = command.ExecuteScalar();
        // No row or a NULL gives default: SUM over no rows gives 0, and a string query gives null.
        // ChangeType turns SQLite's long or text into the requested type, e.g. the text "72" into
        // an int.
        return result is null or DBNull ? default : (T)Convert.ChangeType(result, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads one column of the customer's newest PhoneOrder row. The column name is pasted into the
    /// SQL, so only fixed names are passed.
    /// </summary>
    private long PhoneOrderField(int customerId, string column) =>
        Sql<long>($"SELECT {column} FROM PhoneOrder WHERE CustomerId = $c ORDER BY Id DESC LIMIT 1", ("$c", customerId));

    /// <summary>
    /// Tags become spaces before entities are decoded, so adjacent table cells stay apart; the
    /// assertions match them with \s+.
    /// </summary>
    private static string Text(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " "));

    /// <summary>
    /// Null when the response carries no Location header.
    /// </summary>
    private static string Location(HttpResponseMessage response) => response.Headers.Location?.OriginalString;

    // PaymentLink/PayByAdmin reply: the pay page's path
    private static string PayPath(Newtonsoft.Json.Linq.JObject reply) => new Uri((string)reply["paymentUrl"]).AbsolutePath;

    private HttpResponseMessage PostPayForm(Browser visitor, string payPath, Dictionary<string, string> form)
    {
        // The GET first stores the pay page's antiforgery token in the browser, so the POST
        // carries that page's token.
        visitor.Get(payPath);
        return visitor.Post(payPath, form);
    }

    private string AdminOrderPage(Browser admin, int orderId) => Text(admin.Get($"/Admin/Order/Edit/{orderId}"));

    [Theory]
    [InlineData(true, "Paid")]
    [InlineData(false, "Pending")]
    public void PlaceOrder_makes_the_host_order_from_the_cart_and_completes_the_phone_order(bool markAsPaid, string paymentStatus)
    {
        // `NewOrder` leaves the cart ready with shipping and payment chosen, so PlaceOrder needs
        // only the customer and the options.
        var (admin, customerId, email) = NewOrder();
        // A random suffix lets the assertion find this run's comment on the order page.
        var comment = "Called at " + Guid.NewGuid().ToString("N")[..6];

        // An empty orderDate means no typed date; the next test sends one.
        var reply = admin.PostJson("/Admin/PhoneOrder/PlaceOrder", new { customerId, adminComment = comment, markAsPaid, orderDate = "" });

        Assert.True((bool)reply["success"], reply.ToString());
        // The new order's id is the trailing number of the redirect URL.
        var orderId = int.Parse(Regex.Match((string)reply["redirectUrl"], @"/Admin/Order/Edit/(\d+)$").Groups[1].Value);
        // The phone order must end with StatusId 30 and point at the new order.
        Assert.Equal(30, PhoneOrderField(customerId, "StatusId"));
        Assert.Equal(orderId, PhoneOrderField(customerId, "OrderId"));
        var page = AdminOrderPage(admin, orderId);
        Assert.Contains($"{email} ({customerId})", page);
        // The line row shows the overridden 8.50, the quantity 2, a 0.00 column and the line total
        // 17.00.
        Assert.Matches($@"Classic Mug\s+{Money(UnitPrice)}\s+{Quantity}\s+0\.00\s+{Money(UnitPrice * Quantity)}", page);
        Assert.Matches($@"Shipping\s+{Money(Shipping)}", page);
        Assert.Matches($@"Total\s+{Money(Total)}", page);
        Assert.Matches($@"Payment status\s+{paymentStatus}", page);
        // Expected note: "Classic Mug × 2: $10.00 → $8.50", i.e. the catalogue price and the
        // overridden price.
        Assert.Contains($"Classic Mug × {Quantity}: ${Money(CataloguePrice)} → ${Money(UnitPrice)}", page);
        Assert.Contains("Admin User (admin@yourstore.com)", page);
        Assert.Contains(comment, page);
    }

    [Fact]
    public void PlaceOrder_refuses_a_typed_order_date_and_keeps_the_cart()
    {
        var (admin, customerId, _) = NewOrder();

        var reply = admin.PostJson("/Admin/PhoneOrder/PlaceOrder", new { customerId, adminComment = "", markAsPaid = false, orderDate = "2026-01-02 10:00" });

        Assert.False((bool)reply["success"]);
        // Exactly one error is reported.
        Assert.Single(reply["errors"]);
        // No order exists for this customer, and the cart still holds both mugs.
        Assert.Equal(0, Sql<long>("SELECT COUNT(*) FROM [Order] WHERE CustomerId = $c", ("$c", customerId)));
        Assert.Equal(Quantity, Sql<long>("SELECT SUM(Quantity) FROM ShoppingCartItem WHERE CustomerId = $c", ("$c", customerId)));
    }

    [Fact]
    public void SendPaymentLink_stores_the_email_with_the_link_and_awaits_payment_until_expiry()
    {
        var (admin, customerId, email) = NewOrder();

        var reply = admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId, adminComment = "" });

        Assert.True((bool)reply["success"], reply.ToString());
        Assert.True((bool)reply["emailSent"]);
        var url = (string)reply["paymentUrl"];
        // The link is the base address followed by /phoneorder/pay/ and a 36-character token.
        Assert.Matches("^http://127.0.0.1:5000/phoneorder/pay/[0-9a-f-]{36}$", url);
        // The queued-email list is split into one block per email; Singleline lets .*? span lines.
        // Exactly one block must be addressed to this customer and contain the link.
        var mails = Regex.Matches(admin.Get("/Admin/QueuedEmail/List"), "<div class=\"queued-email\".*?<hr />", RegexOptions.Singleline)
            .Select(m => m.Value).Where(m => m.Contains("To: " + email)).ToList();
        Assert.Contains($"href=\"{url}\"", Assert.Single(mails));
        Assert.Equal(20, PhoneOrderField(customerId, "StatusId"));
        // The julianday difference is in days; × 24 gives hours.
        var hours = Sql<double>("SELECT (julianday(LinkExpiresOnUtc) - julianday(LinkSentOnUtc)) * 24 FROM PhoneOrder WHERE CustomerId = $c", ("$c", customerId));
        // The lifetime equals the stored setting, compared to three decimal places.
        Assert.Equal(Sql<int>("SELECT Value FROM Setting WHERE Name = 'phoneandmanualorderssettings.paymentlinklifetimehours'"), hours, 3);
    }

    [Fact]
    public void PayByAdmin_opens_the_pay_page_where_the_admin_pays_for_the_customer()
    {
        var (admin, customerId, email) = NewOrder();

        var reply = admin.PostJson("/Admin/PhoneOrder/PayByAdmin", new { customerId, adminComment = "paid by phone" });

        Assert.True((bool)reply["success"], reply.ToString());
        var path = (string)reply["framePath"];
        // The frame opens the same page the payment URL points to.
        Assert.Equal(PayPath(reply), path);
        // An anonymous browser gets the "unavailable" page for this path.
        Assert.Contains("unavailable", host.Browser().Get(path)); // only staff may open it
        Assert.Contains("Payment on behalf of Paula Payer", admin.Get(path));
        var response = admin.Post(path, new Dictionary<string, string> { ["PaymentReference"] = "CHK-77" });
        // Posting a reference redirects to /phoneorder/completed/ with the same token.
        Assert.Equal($"/phoneorder/completed/{path.Split('/').Last()}", Location(response));
        var orderId = (int)PhoneOrderField(customerId, "OrderId");
        var page = AdminOrderPage(admin, orderId);
        Assert.Contains($"{email} ({customerId})", page);
        Assert.Matches(@"Payment status\s+Paid", page);
        Assert.Matches($@"Total\s+{Money(Total)}", page);
        Assert.Contains("Admin User (admin@yourstore.com)", page);
        Assert.Contains("paid by phone", page);
        // For the admin, the completed page links to the admin order page; the visitor's page in
        // `Completed_page_shows_the_placed_order` must not.
        Assert.Contains($"/Admin/Order/Edit/{orderId}", admin.Get(Location(response)));
    }

    [Fact]
    public void Pay_page_shows_the_order_to_the_customer_and_to_a_guest_visitor()
    {
        var (admin, customerId, email) = NewOrder();
        var path = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId, adminComment = "" }));

        // One visitor signed in as the customer, one anonymous; both must see the same page.
        foreach (var visitor in new[] { host.Browser(email), host.Browser() })
        {
            var html = visitor.Get(path);
            var text = Text(html);
            // The dollar sign is escaped because it is a regex anchor.
            Assert.Matches($@"Classic Mug MUG-1\s+\${Money(UnitPrice)}\s+{Quantity}\s+\${Money(UnitPrice * Quantity)}", text);
            Assert.Matches($@"Shipping Ground\s+\${Money(Shipping)}", text);
            Assert.Matches($@"Total\s+\${Money(Total)}", text);
            Assert.Contains("Paula Payer, 7 Elm Street Springfield", text);
            Assert.Contains($"<form method=\"post\" action=\"{path}\">", html);
            Assert.Contains("name=\"PaymentReference\"", html);
            // "on behalf" appears only on the admin's view of the page.
            Assert.DoesNotContain("on behalf", html);
        }
    }

    [Fact]
    public void Pay_page_gives_the_error_page_for_an_unknown_expired_or_cancelled_link()
    {
        var visitor = host.Browser();
        // Asserts that the page offers no form and returns the text of the "unavailable"
        // paragraph.
        string ErrorOf(string path)
        {
            var html = visitor.Get(path);
            Assert.DoesNotContain("<form", html);
            return Regex.Match(html, "<p class=\"unavailable\">(.*?)</p>").Groups[1].Value;
        }
        var unknown = ErrorOf($"/phoneorder/pay/{Guid.NewGuid()}");
        Assert.NotEmpty(unknown);
        // A token that isn't a GUID gets the same message as an unknown one.
        Assert.Equal(unknown, ErrorOf("/phoneorder/pay/not-a-token"));

        var (admin, expiredCustomer, _) = NewOrder();
        var expired = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId = expiredCustomer, adminComment = "" }));
        // Moves the expiry one minute into the past directly in the database.
        Sql<long>("UPDATE PhoneOrder SET LinkExpiresOnUtc = $t WHERE CustomerId = $c", ("$t", DateTime.UtcNow.AddMinutes(-1)), ("$c", expiredCustomer));
        var expiredMessage = ErrorOf(expired);
        Assert.NotEmpty(expiredMessage);
        // An expired link gets its own message, unlike an unknown one.
        Assert.NotEqual(unknown, expiredMessage);

        var (_, cancelledCustomer, _) = NewOrder();
        var cancelled = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId = cancelledCustomer, adminComment = "" }));
        // The link works before cancelling, so the later error comes from the cancellation.
        Assert.Contains("name=\"PaymentReference\"", visitor.Get(cancelled));
        Assert.True((bool)admin.PostJson("/Admin/PhoneOrder/CancelPhoneOrder", new { id = PhoneOrderField(cancelledCustomer, "Id") })["success"]);
        // A cancelled link reads exactly like an unknown one.
        Assert.Equal(unknown, ErrorOf(cancelled));
    }

    [Fact]
    public void Paying_places_the_order_and_goes_to_the_order_page_or_the_completed_page()
    {
        var (admin, customerId, email) = NewOrder();
        var signedInPath = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId, adminComment = "" }));
        var response = PostPayForm(host.Browser(email), signedInPath, new()); // no reference given: the order awaits payment
        var orderId = (int)PhoneOrderField(customerId, "OrderId");
        // The signed-in customer lands on their own order details.
        Assert.Equal($"/orderdetails/{orderId}", Location(response));
        Assert.Equal(30, PhoneOrderField(customerId, "StatusId"));
        Assert.Matches(@"Payment status\s+Pending", AdminOrderPage(admin, orderId));

        // A guest and a registered customer each get a link; the same anonymous browser pays both,
        // the guest's first.
        var (_, guestPaysFor, _) = NewOrder(asGuest: true);
        var guestPath = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId = guestPaysFor, adminComment = "" }));
        var (_, registeredPaysFor, _) = NewOrder();
        var visitorPath = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId = registeredPaysFor, adminComment = "" }));
        var guest = host.Browser();
        // a guest customer's link signs the visitor in as that guest; a registered customer's link doesn't
        var guestLanding = Location(PostPayForm(guest, guestPath, new() { ["PaymentReference"] = "G-1" }));
        Assert.Equal($"/orderdetails/{PhoneOrderField(guestPaysFor, "OrderId")}", guestLanding);
        // Still signed in as the guest, the browser isn't the registered customer, so it gets the
        // completed page.
        Assert.Equal(visitorPath.Replace("/pay/", "/completed/"), Location(PostPayForm(guest, visitorPath, new() { ["PaymentReference"] = "G-2" })));
        Assert.Matches(@"Payment status\s+Paid", AdminOrderPage(admin, (int)PhoneOrderField(registeredPaysFor, "OrderId")));
    }

    [Fact]
    public void Paying_asks_for_the_terms_of_service_where_the_store_requires_them()
    {
        var (admin, customerId, _) = NewOrder();
        var path = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId, adminComment = "" }));
        // Turns the terms-of-service requirement on for all stores. The finally block removes it,
        // so later tests on the shared database don't see it.
        Sql<long>("INSERT INTO Setting (Name, Value, StoreId) VALUES ($n, 'True', 0)", ("$n", "ordersettings.termsofserviceonorderconfirmpage"));
        try
        {
            var visitor = host.Browser();
            Assert.Contains("name=\"termsofservice\"", visitor.Get(path));
            var refused = visitor.Post(path, new Dictionary<string, string> { ["PaymentReference"] = "T-1" });
            // Without the checkbox the page is shown again with status 200 rather than
            // redirecting.
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            const string key = "Checkout.TermsOfService.PleaseAccept";
            // Falls back to the key itself when no English resource exists, since `Sql` returns
            // null then.
            var warning = Sql<string>("SELECT ResourceValue FROM LocaleStringResource WHERE ResourceName = $n AND LanguageId = 1", ("$n", key)) ?? key;
            var shown = Regex.Match(refused.Content.ReadAsStringAsync().Result, "<p class=\"warning\">(.*?)</p>").Groups[1].Value;
            Assert.Equal(warning, WebUtility.HtmlDecode(shown));
            // The refused post leaves the phone order at StatusId 20.
            Assert.Equal(20, PhoneOrderField(customerId, "StatusId"));

            // `PostPayForm` reloads the page first, so the retry carries a fresh token.
            var accepted = PostPayForm(visitor, path, new() { ["PaymentReference"] = "T-1", ["termsofservice"] = "on" });
            Assert.Equal(path.Replace("/pay/", "/completed/"), Location(accepted));
            Assert.Equal(30, PhoneOrderField(customerId, "StatusId"));
        }
        finally
        {
            Sql<long>("DELETE FROM Setting WHERE Name = $n", ("$n", "ordersettings.termsofserviceonorderconfirmpage"));
        }
    }

    [Fact]
    public void Completed_page_shows_the_placed_order()
    {
        var (admin, customerId, _) = NewOrder();
        var path = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId, adminComment = "" }));
        var visitor = host.Browser();
        var completed = Location(PostPayForm(visitor, path, new() { ["PaymentReference"] = "C-1" }));
        // The number the customer should see, read from the placed order.
        var orderNumber = Sql<string>("SELECT CustomOrderNumber FROM [Order] WHERE Id = $o", ("$o", PhoneOrderField(customerId, "OrderId")));

        var html = visitor.Get(completed);

        Assert.Contains($"<td class=\"order-number\">{orderNumber}</td>", html);
        Assert.Contains($"<td class=\"order-total\">${Money(Total)}</td>", html);
        Assert.Contains("Check / Money Order", html);
        Assert.DoesNotContain("/Admin/Order/Edit", html);
        // `Send` is used because these responses are redirects whose Location is checked: an
        // unknown completed token redirects to the home page.
        Assert.Equal("/", Location(visitor.Send(HttpMethod.Get, $"/phoneorder/completed/{Guid.NewGuid()}")));
        Assert.Equal(completed, Location(visitor.Send(HttpMethod.Get, path))); // the paid link leads there too
    }

    [Fact]
    public void Payment_plugin_action_called_from_the_pay_page_runs_as_the_phone_order_customer()
    {
        var (admin, customerId, email) = NewOrder();
        var path = PayPath(admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new { customerId, adminComment = "" }));
        var visitor = host.Browser();
        // Calls the payment plugin's endpoint with a chosen Referer and returns its body, which
        // names the customer the request runs as.
        string CurrentCustomer(string referer) =>
            visitor.Send(HttpMethod.Get, "/PaymentCheckMoneyOrder/Customer", referer: referer).Content.ReadAsStringAsync().Result;

        var payPage = visitor.Send(HttpMethod.Get, path);
        Assert.Contains("/PaymentCheckMoneyOrder/Customer", payPage.Content.ReadAsStringAsync().Result);
        // the Referer a browser sends with the pay page's own same-origin call, as the page's Referrer-Policy allows
        var referer = (payPage.Headers.TryGetValues("Referrer-Policy", out var policy) ? policy.Last() : "") switch
        {
            "no-referrer" => null,
            "origin" or "strict-origin" => "http://127.0.0.1:5000/",
            _ => "http://127.0.0.1:5000" + path
        };

        // Without a Referer, the endpoint answers with the visitor's own identity.
        var own = CurrentCustomer(null);
        // With the pay page as Referer, it answers as the phone order's customer.
        Assert.Equal($"{{\"Id\":{customerId},\"Email\":\"{email}\"}}", CurrentCustomer(referer));
        Assert.Equal(own, CurrentCustomer(null));
        Assert.Equal(own, CurrentCustomer($"http://127.0.0.1:5000/phoneorder/pay/{Guid.NewGuid()}"));
        // Neither an unknown token nor the right path on another origin switches the customer.
        Assert.Equal(own, CurrentCustomer("http://elsewhere.example" + path));
    }
}
