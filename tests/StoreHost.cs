/*
 * Hosts the stub web project in memory for the tests, each factory over its own temporary SQLite
 * file. xUnit shares one StoreHost across the "host" collection with parallel runs disabled, so
 * tests share a single database one at a time. `Browser` wraps a client that never follows
 * redirects, so tests can read Location headers. It posts forms carrying the antiforgery token
 * scraped from the last page it loaded.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Tests;

/// <summary>The host stand-in with the plug-in loaded from its build folder, over its own database file.</summary>
public class StoreHost : WebApplicationFactory<Program>
{
    /// <summary>
    /// A fresh file name per factory instance; Dispose deletes it.
    /// </summary>
    public string DbPath { get; } = Path.Combine(Path.GetTempPath(), $"pmo-tests-{Guid.NewGuid():N}.db");

    public static string ContentRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Nop.Web", "Nop.Web.csproj")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "Nop.Web");
        }
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(ContentRoot);
        // The host reads its database from the Store connection string.
        builder.UseSetting("ConnectionStrings:Store", $"Data Source={DbPath}");
    }

    public Browser Browser(string email = null)
    {
        // The base address matches the origin the tests expect in URLs and Referer headers.
        var browser = new Browser(CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri("http://127.0.0.1:5000") }));
        if (email != null)
            browser.Get("/login?email=" + Uri.EscapeDataString(email));
        return browser;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Failures to delete the file are ignored.
        try { File.Delete(DbPath); } catch { }
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<StoreHost> { }

/// <summary>One visitor: keeps its cookies and the antiforgery token, posts forms as the pages do.</summary>
public class Browser
{
    public const string Admin = "admin@yourstore.com";
    private readonly HttpClient _client;
    private string _token;

    public Browser(HttpClient client) => _client = client;

    public HttpResponseMessage Send(HttpMethod method, string url, IDictionary<string, string> form = null, string referer = null)
    {
        var request = new HttpRequestMessage(method, url);
        if (form != null)
            request.Content = new FormUrlEncodedContent(form);
        if (referer != null)
            request.Headers.Referrer = new Uri(referer);
        // Every request, page loads included, is marked as XMLHttpRequest.
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        return _client.SendAsync(request).GetAwaiter().GetResult();
    }

    public string Get(string url, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = Send(HttpMethod.Get, url);
        var html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        // Redirects pass the status check; any other status must equal expected.
        if (response.StatusCode != HttpStatusCode.Redirect)
            Assert.True(response.StatusCode == expected, $"{url}: {(int)response.StatusCode} {html}");
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
        // The stored token is replaced only when the page contains one.
        if (token.Success)
            _token = token.Groups[1].Value;
        return html;
    }

    public HttpResponseMessage Post(string url, object values = null, string referer = null)
    {
        // With no token yet, one is taken from the admin phone-order list.
        _token ??= TokenFrom("/Admin/PhoneOrder/List");
        var form = new Dictionary<string, string> { ["__RequestVerificationToken"] = _token };
        // Values come from a dictionary or from an anonymous object's properties, converted in the
        // invariant culture, e.g. false becomes "False".
        if (values is IDictionary<string, string> dictionary)
            foreach (var pair in dictionary)
                form[pair.Key] = pair.Value;
        else if (values != null)
            foreach (var property in values.GetType().GetProperties())
                form[property.Name] = Convert.ToString(property.GetValue(values), System.Globalization.CultureInfo.InvariantCulture);
        return Send(HttpMethod.Post, url, form, referer);
    }

    public JObject PostJson(string url, object values = null)
    {
        var response = Post(url, values);
        var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {body}");
        return JObject.Parse(body);
    }

    public string TokenFrom(string url)
    {
        Get(url);
        return _token;
    }

    /// <summary>
    /// Replaces the stored token with the one found on the given page.
    /// </summary>
    public void UseTokenFrom(string url) => _token = TokenFrom(url);
}
