// The admin settings screen (002_Data), through the real site.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

/// <summary>
/// The Site fixture is shared by every class in the "site" collection, and xUnit runs those tests
/// one at a time, so the cached setup in site.Template stays meaningful between tests.
/// </summary>
[Collection("site")]
public class AdminTests
{
    /// <summary>
    /// These are the values the admin screen saves, and PortalTests.CrmTotal sends them to the
    /// service directly, so they must match what the service accepts.
    /// </summary>
    public const string CrmUser = "crmadmin@contoso.onmicrosoft.com", CrmPassword = "Crm#Pass2026", OrgUrl = "https://contoso.crm.dynamics.com";
    readonly Site site;

    public AdminTests(Site site)
    {
        this.site = site;
    }

    /// <summary>
    /// Each call uses a fresh browser and clears site.Template, because any save changes the setup
    /// and the next Configure must then save again. The five required boxes get working defaults,
    /// and the given values override them by key. For example, ["txtPassword"] = "wrong" replaces
    /// only the password. The returned browser shows the page after btnSave.
    /// </summary>
    public static async Task<Browser> Save(Site site, Dictionary<string, string> values, Dictionary<string, (string, byte[])> files = null)
    {
        var browser = new Browser();
        site.Template = null;
        await browser.Get(site.Url("?module=CustomerPortalAdmin"));
        var all = new Dictionary<string, string> { ["txtPortalName"] = "Customer Portal", ["txtURL"] = OrgUrl, ["txtUserName"] = CrmUser, ["txtPassword"] = CrmPassword, ["txtServerURL"] = site.CrmUrl };
        foreach (var value in values)
        {
            all[value.Key] = value.Value;
        }
        await browser.Post("btnSave", all, files);
        return browser;
    }

    // What the portal's tests start from: a successful setup with the calendar on, in the given template.
    internal static async Task Configure(Site site, string template = "StandAlone")
    {
        if (site.Template == template)
        {
            return;
        }
        await Save(site, new());
        var browser = await Save(site, new() { ["ddlPortalTemplate"] = template, ["ChkCalendar"] = "true", ["txtRecordPerPage"] = "10", ["lstTopModules"] = "incident,salesorder", ["lstRecentActivities"] = "incident" });
        // site.Template is set only after this check passes; if it fails, Template stays null from
        // Save and the next Configure tries the whole setup again.
        Assert.Contains("Connection Successful!", browser.Text("id_Strong_Error_Message"));
        site.Template = template;
    }

    [Fact]
    public async Task SavedSettingsWithLogoSurviveARestartAndReopenWithTheListsSelected()
    {
        var first = await Save(site, new());
        Assert.Contains("Connection Successful!", first.Text("id_Strong_Error_Message"));
        // The list options are filled from the service, so incident being offered shows that the
        // first save reached it.
        Assert.Contains(first.Find("lstTopModules").QuerySelectorAll("option"), o => o.GetAttribute("value") == "incident");

        byte[] logo = { 137, 80, 78, 71, 0, 1, 2, 255 };
        var second = await Save(site, new() { ["lstTopModules"] = "incident,account", ["lstRecentActivities"] = "incident", ["txtRecordPerPage"] = "5", ["ChkCalendar"] = "true", ["ddlPortalTemplate"] = "StandAlone" },
            new() { ["FileUpload1"] = ("logo.png", logo) });
        Assert.Contains("Your Settings Updated Successfully!", second.Text("id_Strong_Error_Message"));

        // The restart shows that the settings and the logo come back from storage and not from the
        // running process.
        site.Stop();
        site.Start();
        var reopened = new Browser();
        await reopened.Get(site.Url("?module=CustomerPortalAdmin"));
        Assert.Equal(site.CrmUrl, reopened.Find("txtServerURL").GetAttribute("value"));
        // The selected options are sorted before comparing, so their order on the page does not
        // matter.
        Assert.Equal(new[] { "account", "incident" }, reopened.Find("lstTopModules").QuerySelectorAll("option[selected]").Select(o => o.GetAttribute("value")).Order());
        Assert.Equal(new[] { "incident" }, reopened.Find("lstRecentActivities").QuerySelectorAll("option[selected]").Select(o => o.GetAttribute("value")));
        // The logo comes back as a data URL holding the exact uploaded bytes in base64.
        Assert.Equal("data:image;base64," + Convert.ToBase64String(logo), reopened.Find("portalImage").GetAttribute("src"));
        Assert.Equal("5", reopened.Find("txtRecordPerPage").GetAttribute("value"));
        Assert.True(reopened.Find("ChkCalendar").HasAttribute("checked"));

        // With chkLogo posted, the saved logo is removed, and the password is supplied again
        // together with it.
        await reopened.Post("btnSave", new() { ["txtPassword"] = CrmPassword, ["chkLogo"] = "true" });
        // The ?? "" makes a missing src attribute count as empty too.
        Assert.Empty(reopened.Find("portalImage").GetAttribute("src") ?? "");
    }

    [Fact]
    public async Task AWrongCrmPasswordShowsTheServiceMessage()
    {
        var browser = await Save(site, new() { ["txtPassword"] = "wrong" });
        Assert.Equal("Invalid CRM user name or password", browser.Text("id_Strong_Error_Message"));
        Assert.Contains("error", browser.Find("div_Setting_Message").ClassName);
    }

    // The CRM password as the admin screen encrypts it for the service.
    internal static string Encrypt(string password)
    {
        // The key is the SHA-256 of fixed text and the IV is sixteen zero bytes, so the same
        // password always gives the same output, and a stored value can be compared with
        // Assert.Equal.
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
        // EncryptCbc pads with PKCS7 by default. The 27-byte password below therefore fills two
        // 16-byte blocks (32 bytes), which is 44 base64 characters.
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(password), new byte[16]));
    }

    // The settings are saved even when the service refuses the user; the stored password is the whole encrypted value.
    [Fact]
    public async Task APasswordOfSixteenOrMoreCharactersIsStoredWhole()
    {
        string password = "a-password-of-26-characters";
        await Save(site, new() { ["txtPassword"] = password });
        // Pooling=False makes disposing the connection close the database file, instead of leaving
        // it open in the pool while the site keeps using it.
        using var db = new SqliteConnection("Data Source=" + Path.Combine(site.DataDir, "CustomerPortal.db") + ";Pooling=False");
        db.Open();
        // Comparing the whole column with the full encryption shows that no part of the value was
        // cut off or dropped.
        Assert.Equal(Encrypt(password), new SqliteCommand("SELECT Password FROM CP_Admin", db).ExecuteScalar());
    }

    [Fact]
    public async Task AnUnreachableServiceUrlShowsConnectionFailed()
    {
        // The test expects no service to answer on port 9 of the loopback address, so the admin
        // screen takes its connection-failed path.
        var browser = await Save(site, new() { ["txtServerURL"] = "http://127.0.0.1:9" });
        Assert.Equal("Connection failed. Please check dynamic service URI", browser.Text("id_Strong_Error_Message"));
    }

    // The page refuses the post in the browser: each required box has its validator, checked before the submit.
    [Fact]
    public async Task AnEmptyRequiredFieldIsRefused()
    {
        var browser = new Browser();
        await browser.Get(site.Url("?module=CustomerPortalAdmin"));
        string script = browser.Page.Source.Text;
        Assert.Contains("if (!window.ValidatorOnSubmit()) return false;", script);
        foreach (var field in new[] { "txtURL", "txtUserName", "txtPassword", "txtServerURL" })
        {
            // The regex picks the name of the client validator object bound to View_<field>. An
            // empty capture means the field has no validator, and the next line fails the test.
            string validator = Regex.Match(script, $@"(\w+)\.controltovalidate = ""View_{field}"";").Groups[1].Value;
            Assert.NotEmpty(validator);
            Assert.Contains($"{validator}.evaluationfunction = \"RequiredFieldValidatorEvaluateIsValid\";", script);
        }
    }
}
