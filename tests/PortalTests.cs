// The portal page (001_CustomerPortal): sign-in, menu, dashboard, breadcrumb, theme colour and logout, through the real site.
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

[Collection("site")]
public class PortalTests
{
    readonly Site site;

    public PortalTests(Site site)
    {
        this.site = site;
    }

    /// <summary>
    /// Configure saves only when the requested template differs from site.Template, so repeated
    /// sign-ins in the same template skip the admin round trip. The sign-in result is not checked
    /// here; callers assert on the page they get back.
    /// </summary>
    public static async Task<Browser> SignIn(Site site, string user = "ann", string password = "Portal@123", string template = "StandAlone")
    {
        await AdminTests.Configure(site, template);
        var browser = new Browser();
        await browser.Get(site.Url());
        await browser.Post("btnLogin", new() { ["txtUserName"] = user, ["txtPassword"] = password });
        return browser;
    }

    [Fact]
    public async Task SignInSendsVisitorsToItAndRefusesAWrongPasswordOrAnEmptyField()
    {
        await AdminTests.Configure(site);
        var browser = new Browser();
        await browser.Get(site.Url());
        Assert.EndsWith("ctl=portal_login", browser.Address);
        string script = browser.Page.Source.Text;
        Assert.Contains("Login_req_txtUserName.controltovalidate = \"Login_txtUserName\";", script);
        Assert.Contains("Login_req_txtPassword.controltovalidate = \"Login_txtPassword\";", script);

        await browser.Post("btnLogin", new() { ["txtUserName"] = "ann", ["txtPassword"] = "wrong" });
        Assert.Equal("Invalid user name or password", browser.Text("divMessage"));
        // A new Get after the failed sign-in still lands on the login page, so a wrong password
        // creates no session.
        await browser.Get(site.Url());
        Assert.EndsWith("ctl=portal_login", browser.Address);
    }

    /// <summary>
    /// The two templates show the user's name and the calendar under different element ids.
    /// Switching templates makes Configure save again.
    /// </summary>
    [Theory]
    [InlineData("StandAlone", "linkStandAloneUser", "Calendar_id")]
    [InlineData("FullWidth", "linkFullUser", "Calendar_id_footer")]
    public async Task EachContactSeesItsNameAndItsRolesMenu(string template, string userLink, string calendar)
    {
        var ann = await SignIn(site, "ann", "Portal@123", template);
        Assert.EndsWith("ctl=portal_mainpage", ann.Address);
        Assert.Equal("Ann Smith", ann.Text(userLink));
        Assert.Equal(new[] { "account", "appointment", "contact", "incident", "phonecall", "task" }, Menu(ann, "add_"));
        Assert.Equal(new[] { "account", "appointment", "contact", "incident", "kbarticle", "phonecall", "salesorder", "task" }, Menu(ann, "view_"));
        Assert.True(ann.Shown(calendar));

        var bob = await SignIn(site, "bob", "Basic@456", template);
        Assert.Equal("Bob Jones", bob.Text(userLink));
        // bob's role shows no add_ links at all.
        Assert.Empty(Menu(bob, "add_"));
        Assert.Equal(new[] { "appointment", "incident", "kbarticle", "salesorder" }, Menu(bob, "view_"));
        Assert.True(bob.Shown(calendar));
    }

    // The modules whose menu link (add_ or view_) the role is shown.
    static IEnumerable<string> Menu(Browser browser, string kind)
    {
        // The prefix selector finds every add_ or view_ link. Links whose parent carries
        // scp-hideli are hidden from the role and are left out. The prefix is then stripped and
        // the names are sorted, so CustomData "view_incident" with kind "view_" gives "incident".
        return browser.Page.QuerySelectorAll("a[CustomData^=" + kind + "]").Where(a => !a.ParentElement.ClassList.Contains("scp-hideli"))
            .Select(a => a.GetAttribute("CustomData").Substring(kind.Length)).Order();
    }

    [Fact]
    public async Task TheDashboardShowsTheTopModulesCountsAndRecentActivitiesAndItsLinksOpenThem()
    {
        var browser = await SignIn(site);
        Assert.True(browser.Shown("divDashboard"));
        // The dashboard count must equal the total the service reports for the same request.
        Assert.Equal(await CrmTotal("incident"), browser.Text("span_rcdCount_incident"));
        var recent = browser.Page.QuerySelectorAll("a[id*='recentlink###incident###']").ToList();
        Assert.Equal(5, recent.Count);

        string title = recent[0].TextContent;
        await browser.Post(recent[0].Id);
        Assert.True(browser.Shown("record_View_Title"));
        // The link's text must reappear as the title of the record it opens.
        Assert.Equal(title, browser.Text("span_Detail_Col_title"));

        await browser.Post("bdcr_home_link");
        Assert.True(browser.Shown("divDashboard"));
        // This id names a dashboard button that opens the full list view of cases.
        await browser.Post("dbTopModule###ViewAll###incident");
        Assert.True(browser.Shown("div_ListView_Wrapper"));
        Assert.False(browser.Shown("divDashboard"));
        Assert.NotEmpty(browser.Page.QuerySelectorAll("a[CustomData*='###View###']"));
    }

    // Cases of ann that the CRM service counts, asked of the service as the portal asks it.
    async Task<string> CrmTotal(string module)
    {
        // The password is encrypted exactly as the admin screen stores it, so the service accepts
        // the same credential.
        string password = AdminTests.Encrypt(AdminTests.CrmPassword);
        var request = new JsonObject
        {
            ["Credential"] = new JsonObject { ["Username"] = AdminTests.CrmUser, ["Password"] = password, ["Uri"] = AdminTests.OrgUrl, ["Contactid"] = "c0a70000-0000-4000-8000-000000000001" },
            ["RoleCode"] = "premium", ["ModuleCode"] = module, ["DataRequest"] = "data", ["DisplayType"] = "list", ["Fields"] = "title,createdon;String,DateTime",
            ["Paging_limit"] = new JsonObject { ["Pagesize"] = 1, ["Pagenumber"] = 1 }
        };
        var answer = await new HttpClient().PostAsJsonAsync(site.CrmUrl + "/savedata", request);
        return (await answer.Content.ReadFromJsonAsync<JsonObject>())["TotalRecord"].ToString();
    }

    [Fact]
    public async Task TheThemeColourIsAppliedWhenEnabled()
    {
        // This test signs in by hand rather than through SignIn: SignIn would run Configure, which
        // saves again because Save has just cleared site.Template.
        await AdminTests.Save(site, new() { ["ChkThemeColor"] = "true", ["txtThemeColor"] = "#123456", ["ddlPortalTemplate"] = "StandAlone" });
        var browser = new Browser();
        await browser.Get(site.Url());
        await browser.Post("btnLogin", new() { ["txtUserName"] = "ann", ["txtPassword"] = "Portal@123" });
        Assert.Contains("#123456", browser.Find("htmlCss").TextContent);
    }

    [Fact]
    public async Task LogoutClearsTheSessionAndReturnsToSignIn()
    {
        var browser = await SignIn(site);
        await browser.Post("LogoutlinkOption");
        Assert.EndsWith("ctl=portal_login", browser.Address);
        // Once logged out, asking for the main page directly sends the visitor back to sign-in.
        await browser.Get(site.Url("?ctl=portal_mainpage"));
        Assert.EndsWith("ctl=portal_login", browser.Address);
    }
}
