namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

[Collection("host")]
public class AdminPagesTests(StoreHost host)
{
    [Fact]
    public void Create_page_shows_the_order_editor_for_a_customer()
    {
        var admin = host.Browser(Browser.Admin);
        var html = admin.Get("/Admin/PhoneOrder/Create?customerId=2");
        Assert.Contains("john.smith@example.com", html);
    }
}
