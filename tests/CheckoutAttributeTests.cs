/*
 * Integration tests that drive the admin phone-order editor against the shared store host. They
 * check how checkout attribute 2 depends on the value of attribute 1 and on the cart's contents,
 * and how re-saving attributes affects a cart already sent for payment. Results are read both from
 * the returned JSON and from the re-rendered Create page.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

[Collection("host")]
public class CheckoutAttributeTests(StoreHost host)
{
    private const string Mug = "1", Donation = "3", WrapNo = "1", WrapYes = "2";
    private readonly Browser _admin = host.Browser(Browser.Admin);

    /// <summary>
    /// Every post also carries the attribute form, so the wrapping choice is re-sent with each
    /// action. A tuple whose key matches a base field replaces it. Any unsuccessful response fails
    /// the test, with the JSON as its message.
    /// </summary>
    private JObject Post(string action, int customerId, string wrapping, string message = null, params (string, string)[] values)
    {
        var form = new Dictionary<string, string> { ["customerId"] = customerId.ToString(), ["OrderAttributes"] = "1", ["checkout_attribute_1"] = wrapping };
        if (message != null)
            form["checkout_attribute_2"] = message;
        foreach (var (key, value) in values)
            form[key] = value;
        var json = _admin.PostJson("/Admin/PhoneOrder/" + action, form);
        Assert.True((bool)json["success"], json.ToString());
        return json;
    }

    private static string Html(JObject json, string part) => WebUtility.HtmlDecode((string)json["html"][part]);

    private string Editor(int customerId) => WebUtility.HtmlDecode(_admin.Get("/Admin/PhoneOrder/Create?customerId=" + customerId));

    /// <summary>
    /// The GUID in N format gives each customer its own e-mail. The product goes in with quantity 1
    /// and an entered price of 5.
    /// </summary>
    private int NewCustomer(string product, string wrapping)
    {
        var created = _admin.PostJson("/Admin/PhoneOrder/CustomerCreate", new Dictionary<string, string>
        {
            ["NewCustomer.Email"] = $"ca-{Guid.NewGuid():N}@example.com", ["NewCustomer.FirstName"] = "Carla", ["NewCustomer.LastName"] = "Attr"
        });
        var id = (int)created["customerId"];
        Post("AddProduct", id, wrapping, null, ("productId", product), ("quantity", "1"), ("combinationId", "0"), ("customerEnteredPrice", "5"));
        return id;
    }

    /// <summary>
    /// Sets a billing address and check/money order payment so that a payment link can be sent for
    /// this customer.
    /// </summary>
    private int PayableCustomer(string wrapping)
    {
        var id = NewCustomer(Donation, wrapping);
        Post("AddressSave", id, wrapping, null, ("CustomerId", id.ToString()), ("AddressType", "billing"), ("Address.FirstName", "Carla"),
            ("Address.LastName", "Attr"), ("Address.Email", "carla@example.com"), ("Address.CountryId", "1"), ("Address.City", "New York"),
            ("Address.Address1", "1 Main St"), ("Address.ZipPostalCode", "10001"), ("Address.PhoneNumber", "555"));
        Post("SelectPaymentMethod", id, wrapping, null, ("systemName", "Payments.CheckMoneyOrder"));
        return id;
    }

    [Fact]
    public void Gift_message_is_kept_only_while_wrapping_is_chosen_and_the_cart_needs_shipping()
    {
        var id = NewCustomer(Mug, WrapNo);
        var hidden = Post("SaveCheckoutAttributes", id, WrapNo, "Happy birthday");
        Assert.Equal(new[] { 2 }, hidden["hiddenCheckoutAttributeIds"].Select(t => (int)t));
        // With wrapping not chosen, the message block is rendered hidden and the posted message is
        // not kept.
        Assert.Contains("<div data-ca=\"2\" hidden=\"hidden\">", Editor(id));
        Assert.DoesNotContain("Happy birthday", Editor(id));

        var shown = Post("SaveCheckoutAttributes", id, WrapYes, "Happy birthday");
        Assert.Empty(shown["hiddenCheckoutAttributeIds"]);
        Assert.Contains("<input name=\"checkout_attribute_2\" value=\"Happy birthday\" />", Editor(id));

        Post("AddProduct", id, WrapYes, null, ("productId", Donation), ("quantity", "1"), ("combinationId", "0"), ("customerEnteredPrice", "5"));
        var cart = _admin.Get("/Admin/PhoneOrder/Create?customerId=" + id);
        // The cart is read raw, not decoded, and the regex takes the itemId of the Classic Mug
        // line.
        var mugItem = System.Text.RegularExpressions.Regex.Match(cart, "name=\"itemId\" value=\"(\\d+)\" />\\s*<b>Classic Mug").Groups[1].Value;
        // Posted without the attribute form, so only the removal applies. With just the donation
        // left, attribute 2 is not rendered at all.
        _admin.PostJson("/Admin/PhoneOrder/RemoveCartItem", new { customerId = id, itemId = mugItem });
        Assert.DoesNotContain("data-ca=\"2\"", Editor(id));

        _admin.PostJson("/Admin/PhoneOrder/AddProduct", new { customerId = id, productId = Mug, quantity = 1 });
        // Once the mug is back, the message input is empty: the earlier message was dropped while
        // the block was gone.
        Assert.Contains("<input name=\"checkout_attribute_2\" />", Editor(id));
    }

    [Fact]
    public void Changed_attributes_return_an_order_awaiting_payment_to_draft_and_unchanged_ones_do_not()
    {
        var id = PayableCustomer(WrapNo);
        var link = _admin.PostJson("/Admin/PhoneOrder/SendPaymentLink", new Dictionary<string, string>
        {
            ["customerId"] = id.ToString(), ["OrderAttributes"] = "1", ["checkout_attribute_1"] = WrapNo
        });
        Assert.NotNull((string)link["paymentUrl"]);

        // Re-saving the same choice leaves the cart awaiting payment, while switching wrapping
        // takes it out. The $8.00 subtotal is the $5 donation plus the $3 that wrapping adds.
        Assert.True((bool)Post("SaveCheckoutAttributes", id, WrapNo)["awaitingPayment"]);
        var changed = Post("SaveCheckoutAttributes", id, WrapYes);
        Assert.False((bool)changed["awaitingPayment"]);
        Assert.Contains("<td>Subtotal</td><td>$8.00</td>", Html(changed, "totals"));
    }
}
