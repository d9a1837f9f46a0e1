/*
 * Drives the phone-order create page against the shared host. Each test makes a fresh customer
 * through CustomerCreate, posts fields as the page does through Post or Ok, and reads the returned
 * HTML panels (cart, totals, addresses, shipping, payment, discounts) as collapsed text. Settings
 * and seed rows are written straight through repositories in a fresh service scope. Changed
 * settings are restored in finally blocks, so a failed assertion does not leave them changed for
 * later tests in the same collection. Expected amounts follow from the store's seeded catalog,
 * such as a $10 mug.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

/// <summary>Jobs 6-13: the create page's editing actions, posted as the page posts them; the panel JSON is checked.</summary>
[Collection("host")]
public class CreatePageEditingTests(StoreHost host)
{
    private const string Po = "/Admin/PhoneOrder/";
    private readonly Browser _admin = host.Browser(Browser.Admin);

    /// <summary>
    /// The GUID in N format gives each test its own customer and cart, so tests sharing the host do
    /// not see each other's items.
    /// </summary>
    private int NewCustomer()
    {
        var email = $"j11-{Guid.NewGuid():N}@example.com";
        var created = _admin.PostJson(Po + "CustomerCreate", new Dictionary<string, string>
        {
            ["NewCustomer.Email"] = email, ["NewCustomer.FirstName"] = "Ann", ["NewCustomer.LastName"] = "Lee"
        });
        Assert.True((bool)created["success"], created.ToString());
        return (int)created["customerId"];
    }

    /// <summary>
    /// Each property of the anonymous object becomes a form field, with a double underscore turned
    /// into a dot (Address__City posts as Address.City). Values are formatted with the invariant
    /// culture, so 7.25 posts with a dot and true as True. With no object, only customerId is sent.
    /// </summary>
    private JObject Post(string action, int customerId, object values = null)
    {
        var form = new Dictionary<string, string> { ["customerId"] = customerId.ToString() };
        foreach (var property in values?.GetType().GetProperties() ?? [])
            form[property.Name.Replace("__", ".")] = Convert.ToString(property.GetValue(values), System.Globalization.CultureInfo.InvariantCulture);
        return _admin.PostJson(Po + action, form);
    }

    /// <summary>
    /// Unlike Post, which lets a test inspect a failure, this fails the test at once, naming the
    /// action and the returned errors.
    /// </summary>
    private JObject Ok(string action, int customerId, object values = null)
    {
        var json = Post(action, customerId, values);
        Assert.True((bool)json["success"], $"{action}: {json["errors"]}");
        return json;
    }

    /// <summary>
    /// Tags become spaces, whitespace runs collapse and entities are decoded, so
    /// "&lt;td&gt;Subtotal&lt;/td&gt;&lt;td&gt;$8.00&lt;/td&gt;" reads "Subtotal $8.00". Null gives
    /// an empty string.
    /// </summary>
    private static string Text(string html) => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", "<[^>]+>", " "), @"\s+", " ")).Trim();

    private static string Text(JObject json, string part) => Text((string)json["html"][part]);

    /// <summary>
    /// Takes the first itemId in the cart panel. With no match the group is empty and int.Parse
    /// throws.
    /// </summary>
    private static int FirstItemId(JObject json) => int.Parse(Regex.Match((string)json["html"]["cart"], "name=\"itemId\" value=\"(\\d+)\"").Groups[1].Value);

    /// <summary>
    /// A fresh scope lets scoped services such as repositories be resolved outside a request. The
    /// task is waited on synchronously, and the scope is disposed once it has finished.
    /// </summary>
    private T Arrange<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = host.Services.CreateScope();
        return action(scope.ServiceProvider).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Writes the setting row directly and returns the old value for a finally block to put back.
    /// First throws when no setting has that name.
    /// </summary>
    private string SetSetting(string name, string value) => Arrange(async services =>
    {
        var repository = services.GetRequiredService<IRepository<Setting>>();
        var setting = repository.Table.First(s => s.Name == name);
        var old = setting.Value;
        setting.Value = value;
        await repository.UpdateAsync(setting);
        return old;
    });

    /// <summary>
    /// Id 0 asks for a new address. StateProvinceId 2 is California, the second state returned for
    /// country 1 in the address test.
    /// </summary>
    private static readonly object BillingAddress = new
    {
        AddressType = "billing", Address__Id = 0, Address__FirstName = "Ann", Address__LastName = "Lee", Address__Email = "ann@example.com",
        Address__CountryId = 1, Address__StateProvinceId = 2, Address__City = "Fresno", Address__Address1 = "5 Elm St", Address__ZipPostalCode = "93701", Address__PhoneNumber = "555"
    };

    [Fact]
    public void Products_are_searched_browsed_and_configured()
    {
        var id = NewCustomer();
        // A name term and a SKU term each return exactly one match. The SKU of a combination
        // returns that combination's id and needs no further configuration.
        var mug = JArray.Parse(_admin.Get($"{Po}ProductSearch?customerId={id}&term=mug")).Single();
        Assert.Equal(("Classic Mug", 10m), ((string)mug["name"], (decimal)mug["priceValue"]));
        var combination = JArray.Parse(_admin.Get($"{Po}ProductSearch?customerId={id}&term=TSHIRT-L")).Single();
        Assert.Equal((2, 1, false), ((int)combination["id"], (int)combination["combinationId"], (bool)combination["requiresConfiguration"]));

        // Filtered to category 1 and stock, only the mug and the shirt remain. Unfiltered, Start 2
        // with Length 2 gives the third and fourth products.
        var inStock = _admin.PostJson(Po + "ProductBrowseList", new { CustomerId = id, SearchCategoryId = 1, SearchInStockOnly = true, Start = 0, Length = 15, Draw = 1 });
        Assert.Equal(["Classic Mug", "Custom T-Shirt"], inStock["Data"].Select(p => (string)p["Name"]));
        var secondPage = _admin.PostJson(Po + "ProductBrowseList", new { CustomerId = id, Start = 2, Length = 2, Draw = 1 });
        Assert.Equal(["Donation", "Sold-out Poster"], secondPage["Data"].Select(p => (string)p["Name"]));

        var dialog = Text(_admin.Get($"{Po}ProductConfigure?customerId={id}&productId=2"));
        // The shirt dialog lists the required Size with its values and the Large surcharge; the
        // donation dialog asks for a price instead.
        Assert.Contains("Size * Small Large +$5.00", dialog);
        Assert.Contains("Price", Text(_admin.Get($"{Po}ProductConfigure?customerId={id}&productId=3")));
    }

    [Fact]
    public void AddProduct_adds_plain_products_attributes_and_combinations()
    {
        var id = NewCustomer();
        // Two mugs at $10 plus one small shirt make $40, so the small shirt costs $20.
        Ok("AddProduct", id, new { productId = 1, quantity = 2, combinationId = 0 });
        var small = Ok("AddProduct", id, new { productId = 2, quantity = 1, combinationId = 0, product_attribute_1 = 1 });
        Assert.Contains("Size: Small", Text(small, "cart"));
        Assert.Contains("Subtotal $40.00", Text(small, "totals"));

        // Quantity 0 still adds one unit of the combination: $67 - $40 = $27 for the large shirt.
        var combination = Ok("AddProduct", id, new { productId = 2, quantity = 0, combinationId = 1 });
        Assert.Contains("TSHIRT-L Size: Large [+$5.00]", Text(combination, "cart"));
        Assert.Contains("Subtotal $67.00", Text(combination, "totals"));
        // Choosing Large by attribute matches the combination's line and merges into it: 2 × $27 =
        // $54.
        var same = Ok("AddProduct", id, new { productId = 2, quantity = 1, combinationId = 0, product_attribute_1 = 2 });
        Assert.Contains("× $27.00 New unit price USD = $54.00", Text(same, "cart"));

        // Without the required Size the add fails with an error naming it, and product 4 is
        // refused as out of stock.
        var missing = Post("AddProduct", id, new { productId = 2, quantity = 1, combinationId = 0 });
        Assert.False((bool)missing["success"]);
        Assert.Contains("Size", (string)missing["errors"][0]);
        Assert.Equal("Out of stock", (string)Post("AddProduct", id, new { productId = 4, quantity = 1, combinationId = 0 })["errors"][0]);
    }

    [Fact]
    public void AddProduct_keeps_a_custom_unit_price_and_a_customer_entered_price()
    {
        var id = NewCustomer();
        // A custom unit price is shown beside the catalog price with a reset: 2 × $8.50 = $17.
        var custom = Ok("AddProduct", id, new { productId = 1, quantity = 2, combinationId = 0, unitPrice = "8.50" });
        Assert.Contains("× $8.50 New unit price USD (catalog price $10.00) reset = $17.00", Text(custom, "cart"));
        Assert.Contains("Subtotal $17.00", Text(custom, "totals"));
        // Adding a mug without a price keeps the custom price on the merged line (3 × $8.50 =
        // $25.50). Adding one with a price applies it to the whole line (4 × $7 = $28).
        Assert.Contains("Subtotal $25.50", Text(Ok("AddProduct", id, new { productId = 1, quantity = 1, combinationId = 0 }), "totals"));
        Assert.Contains("Subtotal $28.00", Text(Ok("AddProduct", id, new { productId = 1, quantity = 1, combinationId = 0, unitPrice = "7" }), "totals"));

        // The entered price adds to the subtotal ($28 + $42.50 = $70.50). 5000 is outside 1.00 to
        // 1000.00, so it is refused and the subtotal stays as it was.
        var entered = Ok("AddProduct", id, new { productId = 3, quantity = 1, combinationId = 0, customerEnteredPrice = "42.5" });
        Assert.Contains("Donation DONATION", Text(entered, "cart"));
        Assert.Contains("Subtotal $70.50", Text(entered, "totals"));
        var outOfRange = Post("AddProduct", id, new { productId = 3, quantity = 1, combinationId = 0, customerEnteredPrice = "5000" });
        Assert.Contains("1.00 to 1000.00", (string)outOfRange["errors"][0]);
        Assert.Contains("Subtotal $70.50", Text(outOfRange, "totals"));
        var badText = Post("AddProduct", id, new { productId = 1, quantity = 1, combinationId = 0, unitPrice = "abc" });
        Assert.Equal("The price is not a valid number.", (string)badText["errors"].Single());

        // In euros the $20 catalog price shows as 18,00 €, a rate of 0.9. The subtotal is the
        // earlier $70.50 as 63,45 € plus the new 9,00 € line, giving 72,45 €.
        Ok("SetCurrency", id, new { currencyId = 2 });
        var euro = Ok("AddProduct", id, new { productId = 2, quantity = 1, combinationId = 0, product_attribute_1 = 1, unitPrice = "9" });
        Assert.Contains("× 9,00 € New unit price EUR (catalog price 18,00 €)", Text(euro, "cart"));
        Assert.Contains("Subtotal 72,45 €", Text(euro, "totals"));
    }

    [Fact]
    public void Cart_lines_change_quantity_and_unit_price_reset_and_go()
    {
        var id = NewCustomer();
        var itemId = FirstItemId(Ok("AddProduct", id, new { productId = 1, quantity = 1, combinationId = 0 }));
        // An empty unitPrice keeps the catalog price: 3 × $10 = $30.
        Assert.Contains("Subtotal $30.00", Text(Ok("UpdateCartItem", id, new { itemId, quantity = 3, unitPrice = "" }), "totals"));
        // The setting is flipped for this one check and restored even if the assertion fails.
        var selectable = SetSetting("taxsettings.allowcustomerstoselecttaxdisplaytype", "True");
        try { Assert.Contains("Prices exclude tax", Text(Ok("Refresh", id), "totals")); } // no choice, no role default: the store's type
        finally { SetSetting("taxsettings.allowcustomerstoselecttaxdisplaytype", selectable); }
        // A typed price sticks when later updates leave the field empty (4 × $7.25 = $29), until
        // resetUnitPrice brings back $10 (4 × $10 = $40).
        var priced = Ok("UpdateCartItem", id, new { itemId, quantity = 3, unitPrice = "7.25" });
        Assert.Contains("× $7.25 New unit price USD (catalog price $10.00) reset = $21.75", Text(priced, "cart"));
        Assert.Contains("Subtotal $21.75", Text(priced, "totals"));
        Assert.Contains("Subtotal $29.00", Text(Ok("UpdateCartItem", id, new { itemId, quantity = 4, unitPrice = "" }), "totals"));
        var reset = Ok("UpdateCartItem", id, new { itemId, quantity = 4, unitPrice = "", resetUnitPrice = true });
        Assert.Contains("× $10.00 New unit price USD = $40.00", Text(reset, "cart"));
        Assert.Equal("The price is not a valid number.", (string)Post("UpdateCartItem", id, new { itemId, quantity = 1, unitPrice = "x" })["errors"].Single());

        // In euros the $10 catalog price shows as 9,00 €, yet a typed 9 is still shown with its
        // catalog note and a reset: 4 × 9 € = 36 €.
        Ok("SetCurrency", id, new { currencyId = 2 });
        Assert.Contains("× 9,00 € New unit price EUR (catalog price 9,00 €) reset = 36,00 €", Text(Ok("UpdateCartItem", id, new { itemId, quantity = 4, unitPrice = "9" }), "cart"));
        // Removing the only line empties the cart. The currency choice survives, so two new mugs
        // total 18,00 €.
        Assert.Contains("The cart is empty.", Text(Ok("RemoveCartItem", id, new { itemId }), "cart"));
        Ok("AddProduct", id, new { productId = 1, quantity = 2, combinationId = 0 });
        Assert.Contains("Subtotal 18,00 €", Text(Ok("Refresh", id), "totals"));
    }

    [Fact]
    public void Addresses_are_edited_saved_and_selected()
    {
        var id = NewCustomer();
        Ok("AddProduct", id, new { productId = 1, quantity = 1, combinationId = 0 });
        // A new billing address comes prefilled with the customer's name, and the states for
        // country 1 come back as New York, then California.
        var dialog = _admin.Get($"{Po}AddressEdit?customerId={id}&addressId=0&addressType=billing");
        Assert.Contains("New address", dialog);
        Assert.Contains("name=\"Address.FirstName\" value=\"Ann\"", dialog);
        Assert.Equal(["New York", "California"], JArray.Parse(_admin.Get($"{Po}GetStates?countryId=1")).Select(s => (string)s["name"]));

        // Each missing field gets its own message, here the first name and the street.
        var invalid = Post("AddressSave", id, new { AddressType = "billing", Address__Id = 0, Address__FirstName = "", Address__LastName = "Lee", Address__Email = "ann@example.com" });
        var errors = invalid["errors"].Select(e => (string)e).ToList();
        Assert.Contains("First name is required.", errors);
        Assert.Contains("Street address is required.", errors);

        // With only a billing address saved, the panel offers to ship to it.
        var billing = Text(Ok("AddressSave", id, BillingAddress), "addresses");
        Assert.Contains("Ann Lee, 5 Elm St Fresno, California 93701 United States", billing);
        Assert.Contains("Ship to the billing address.", billing);
        var shipping = Ok("AddressSave", id, new
        {
            AddressType = "shipping", Address__Id = 0, Address__FirstName = "Bo", Address__LastName = "Lee", Address__Email = "bo@example.com",
            Address__CountryId = 1, Address__StateProvinceId = 1, Address__City = "Albany", Address__Address1 = "1 Oak St", Address__ZipPostalCode = "12207", Address__PhoneNumber = "556"
        });
        Assert.Contains("Bo Lee, 1 Oak St Albany, New York 12207", Text(shipping, "addresses"));
        // The panel's two selected options are the billing and the shipping address ids, in that
        // order. Saving a shipping address separately gives it its own id.
        var ids = Regex.Matches((string)shipping["html"]["addresses"], "<option value=\"(\\d+)\" selected").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.NotEqual(ids[0], ids[1]);

        Assert.Contains("name=\"Address.City\" value=\"Fresno\"", _admin.Get($"{Po}AddressEdit?customerId={id}&addressId={ids[0]}&addressType=billing"));
        // Editing by id changes the saved billing address in place, so it now shows Oakland.
        var edited = Ok("AddressSave", id, new { AddressType = "billing", Address__Id = ids[0], Address__FirstName = "Ann", Address__LastName = "Lee", Address__Email = "ann@example.com", Address__CountryId = 1, Address__StateProvinceId = 2, Address__City = "Oakland", Address__Address1 = "5 Elm St", Address__ZipPostalCode = "93701", Address__PhoneNumber = "555" });
        Assert.Contains("Ann Lee, 5 Elm St Oakland, California", Text(edited, "addresses"));
        Assert.Contains("Ship to the billing address Shipping address", Text(edited, "addresses"));

        // Only the text between the shipping heading and the next Edit is checked: Albany leaves
        // the shipping block once shipping falls back to billing.
        var same = Text(Ok("ShipToSameAddress", id), "addresses");
        Assert.Contains("Ship to the billing address.", same);
        Assert.DoesNotContain("Albany, New York", same.Split("Shipping address")[1].Split("Edit")[0]);
        // Selecting the Albany address for shipping with shipToSameAddress false brings it back.
        // Selecting it for billing with true puts it in the billing block, between the "---"
        // marker and the shipping heading.
        var selected = Text(Ok("SelectAddress", id, new { addressType = "shipping", addressId = ids[1], shipToSameAddress = false }), "addresses");
        Assert.Contains("Bo Lee, 1 Oak St Albany", selected.Split("Shipping address")[1]);
        var both = Text(Ok("SelectAddress", id, new { addressType = "billing", addressId = ids[1], shipToSameAddress = true }), "addresses");
        Assert.Contains("Bo Lee, 1 Oak St Albany", both.Split("Shipping address")[0].Split("---")[1]);
        Assert.Contains("Ship to the billing address.", both);
    }

    [Fact]
    public void Checkout_attributes_are_saved_with_their_price()
    {
        var id = NewCustomer();
        Ok("AddProduct", id, new { productId = 1, quantity = 1, combinationId = 0 });
        // Value 2 of attribute 1 adds $3 to the $10 mug and shows as selected on the Create page.
        // Value 1 brings the subtotal back to $10.
        var yes = Ok("SaveCheckoutAttributes", id, new { OrderAttributes = 1, checkout_attribute_1 = 2 });
        Assert.Contains("Subtotal $13.00", Text(yes, "totals"));
        Assert.Contains("<option value=\"2\" selected=\"selected\">Yes", _admin.Get($"{Po}Create?customerId={id}"));
        Assert.Contains("Subtotal $10.00", Text(Ok("SaveCheckoutAttributes", id, new { OrderAttributes = 1, checkout_attribute_1 = 1 }), "totals"));
    }

    [Fact]
    public void Shipping_is_calculated_and_selected()
    {
        var id = NewCustomer();
        // Rates need an address, here the billing one, and two mugs make $20 before shipping.
        Ok("AddressSave", id, BillingAddress);
        Ok("AddProduct", id, new { productId = 1, quantity = 2, combinationId = 0 });
        var offered = Ok("CalculateShipping", id);
        Assert.Contains("Ground $8.00 Ground delivery", Text(offered, "shipping"));
        Assert.Contains("Express $18.00 Express delivery", Text(offered, "shipping"));
        // The pickup point id is taken from the rendered hidden field so that it can be posted
        // back.
        var pickupId = Regex.Match((string)offered["html"]["shipping"], "name=\"pickupPointId\" value=\"([^\"]+)\"").Groups[1].Value;

        // Ground gives $20 + $8 = $28. An allowed override prices Express at $12.50 instead of
        // $18, giving $32.50. With the override setting off, customRate 1 is ignored and Express
        // stays $18, giving $38.
        Assert.Contains("Shipping Ground $8.00 Tax $0.00 Total $28.00", Text(Ok("SelectShippingOption", id, new { name = "Ground", systemName = "Shipping.RateByItem", isPickupPoint = false, customRate = "" }), "totals"));
        var overridden = Ok("SelectShippingOption", id, new { name = "Express", systemName = "Shipping.RateByItem", isPickupPoint = false, customRate = "12.5" });
        Assert.Contains("Express $12.50 (changed)", Text(overridden, "shipping"));
        Assert.Contains("Total $32.50", Text(overridden, "totals"));
        var old = SetSetting("phoneandmanualorderssettings.allowshippingrateoverride", "False");
        try
        {
            Assert.Contains("Shipping Express $18.00 Tax $0.00 Total $38.00", Text(Ok("SelectShippingOption", id, new { name = "Express", systemName = "Shipping.RateByItem", isPickupPoint = false, customRate = "1" }), "totals"));
        }
        finally { SetSetting("phoneandmanualorderssettings.allowshippingrateoverride", old); }

        // Pickup adds no shipping, so the total is the $20 of goods. An unknown pickup point id
        // comes back with messages.
        var pickup = Ok("SelectShippingOption", id, new { name = "", systemName = "Pickup.PickupInStore", isPickupPoint = true, pickupPointId = pickupId });
        Assert.Contains("Total $20.00", Text(pickup, "totals"));
        Assert.Matches("value=\"true\" />\\s*<input type=\"hidden\" name=\"pickupPointId\" value=\"" + pickupId + "\" />\\s*<label><input type=\"radio\" name=\"selected\" checked", (string)pickup["html"]["shipping"]);
        Assert.NotEmpty(Post("SelectShippingOption", id, new { name = "", systemName = "Pickup.PickupInStore", isPickupPoint = true, pickupPointId = "nope" })["messages"]);

        // A free-form option adds its rate: $20 + $7.25 = $27.25. A rate that is not a number
        // fails.
        var custom = Ok("SelectCustomShippingOption", id, new { name = "Courier", rate = "7.25" });
        Assert.Contains("Selected: Courier $7.25", Text(custom, "shipping"));
        Assert.Contains("Total $27.25", Text(custom, "totals"));
        Assert.False((bool)Post("SelectCustomShippingOption", id, new { name = "Courier", rate = "zz" })["success"]);
    }

    [Fact]
    public void Payment_methods_follow_the_phone_order_only_setting()
    {
        var id = NewCustomer();
        // A $5 donation fills the cart. Choosing check/money order marks its radio checked, while
        // an unknown system name fails.
        Ok("AddProduct", id, new { productId = 3, quantity = 1, combinationId = 0, customerEnteredPrice = "5" });
        var chosen = Ok("SelectPaymentMethod", id, new { systemName = "Payments.CheckMoneyOrder" });
        Assert.Contains("value=\"Payments.CheckMoneyOrder\" checked=\"checked\"", (string)chosen["html"]["payment"]);
        Assert.False((bool)Post("SelectPaymentMethod", id, new { systemName = "Payments.Unknown" })["success"]);

        // With no active payment methods, check/money order is neither listed nor selectable until
        // the phone-order-only setting names it. The finally blocks restore both settings in
        // reverse order.
        var active = SetSetting("paymentsettings.activepaymentmethodsystemnames", "");
        try
        {
            Assert.DoesNotContain("Check / Money Order", Text(Ok("Refresh", id), "payment"));
            Assert.False((bool)Post("SelectPaymentMethod", id, new { systemName = "Payments.CheckMoneyOrder" })["success"]);
            var phoneOnly = SetSetting("phoneandmanualorderssettings.phoneorderonlypaymentmethods", "Payments.CheckMoneyOrder");
            try
            {
                Assert.Contains("Check / Money Order", Text(Ok("SelectPaymentMethod", id, new { systemName = "Payments.CheckMoneyOrder" }), "payment"));
            }
            finally { SetSetting("phoneandmanualorderssettings.phoneorderonlypaymentmethods", phoneOnly); }
        }
        finally { SetSetting("paymentsettings.activepaymentmethodsystemnames", active); }
    }

    [Fact]
    public void Coupons_gift_cards_and_reward_points_lower_the_total()
    {
        var id = NewCustomer();
        var code = "J11-" + Guid.NewGuid().ToString("N")[..8];
        // The $15 gift card and 20 reward points for this customer in store 1 are inserted
        // directly. The card id is kept so the card can be removed later.
        var cardId = Arrange(async services =>
        {
            var card = new GiftCard { Amount = 15m, IsGiftCardActivated = true, GiftCardCouponCode = code, CreatedOnUtc = DateTime.UtcNow };
            await services.GetRequiredService<IRepository<GiftCard>>().InsertAsync(card);
            await services.GetRequiredService<IRepository<RewardPointsHistory>>().InsertAsync(new RewardPointsHistory { CustomerId = id, StoreId = 1, Points = 20, CreatedOnUtc = DateTime.UtcNow });
            return card.Id;
        });
        Assert.Contains("Total $100.00", Text(Ok("AddProduct", id, new { productId = 3, quantity = 1, combinationId = 0, customerEnteredPrice = "100" }), "totals"));

        // Each step lowers the $100 total: the 10% coupon to $90, the $15 card to $75 with nothing
        // left on it, and 20 points worth $20 to $55. Turning points off returns it to $75.
        var coupon = Ok("ApplyDiscountCoupon", id, new { couponCode = "SAVE10" });
        Assert.Contains("SAVE10 10% off the order", Text(coupon, "discounts"));
        Assert.Contains("Discount -$10.00 Total $90.00", Text(coupon, "totals"));
        Assert.Equal("Coupon code is not valid.", (string)Post("ApplyDiscountCoupon", id, new { couponCode = "NOPE" })["errors"].Single());
        var card = Ok("ApplyGiftCard", id, new { giftCardCouponCode = code });
        Assert.Contains($"Gift card {code} (remaining $0.00) -$15.00 Total $75.00", Text(card, "totals"));
        Assert.Equal("Enter a gift card code.", (string)Post("ApplyGiftCard", id, new { giftCardCouponCode = "NOPE" })["errors"].Single());

        var points = Ok("UseRewardPoints", id, new { useRewardPoints = true });
        Assert.Contains("Use reward points (20 = $20.00)", Text(points, "discounts"));
        Assert.Contains("20 reward points -$20.00 Total $55.00", Text(points, "totals"));
        Assert.Contains("Total $75.00", Text(Ok("UseRewardPoints", id, new { useRewardPoints = false }), "totals"));

        // Removal runs in reverse: without the card the total is back to $90, and without the
        // coupon back to $100.
        var withoutCard = Ok("RemoveGiftCard", id, new { giftCardId = cardId });
        Assert.DoesNotContain(code, Text(withoutCard, "discounts"));
        Assert.Contains("Discount -$10.00 Total $90.00", Text(withoutCard, "totals"));
        var removed = Ok("RemoveDiscountCoupon", id, new { couponCode = "SAVE10" });
        Assert.DoesNotContain("SAVE10", Text(removed, "discounts"));
        Assert.Contains("Tax $0.00 Total $100.00", Text(removed, "totals"));
    }
}
