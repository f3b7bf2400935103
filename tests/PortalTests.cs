// The portal page (001_CustomerPortal): sign-in, menu, dashboard, breadcrumb, theme colour and logout, through the real site.
using Xunit;

[Collection("site")]
public class PortalTests
{
    readonly Site site;

    public PortalTests(Site site)
    {
        this.site = site;
    }

    public static async Task<Browser> SignIn(Site site, string user = "ann", string password = "Portal@123", string template = "StandAlone")
    {
        await AdminTests.Configure(site, template);
        var browser = new Browser();
        await browser.Get(site.Url());
        await browser.Post("btnLogin", new() { ["txtUserName"] = user, ["txtPassword"] = password });
        return browser;
    }
}
