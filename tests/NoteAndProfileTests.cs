// Notes with attachments on a case (J9) and the contact's profile (J10), through the real site.
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class NoteAndProfileTests
{
    readonly Site site;

    public NoteAndProfileTests(Site site)
    {
        this.site = site;
    }

    // ann opens the first case of her dashboard's recent activity and adds a note with the given file.
    async Task<Browser> AddNote(string subject, string fileName, byte[] bytes)
    {
        var browser = await PortalTests.SignIn(site);
        await browser.Post(browser.Page.QuerySelectorAll("a[id*='recentlink###incident###']").First().Id);
        await browser.Post("btnSubmitNote", new() { ["txt_subject"] = subject, ["txt_notetext"] = "from the tests" }, new() { ["fileUpload_documentbody"] = (fileName, bytes) });
        return browser;
    }

    [Fact]
    public async Task ANoteWithAFileIsAddedToACaseAndDownloadsByteForByte()
    {
        byte[] bytes = new byte[3000];
        // Random bytes make the byte-for-byte comparison meaningful; a file of zeros would hide a
        // download that was truncated or padded with zeros.
        new Random().NextBytes(bytes);
        string subject = "Scan " + Guid.NewGuid();
        var browser = await AddNote(subject, "scan.pdf", bytes);
        Assert.Equal("Note added successfully.", browser.Text("span_addNote_message"));

        var page = browser.Page;
        // The subject is unique, so Single picks out exactly this note among the case's notes.
        var note = page.QuerySelectorAll("ul.scp-notes li").Single(li => li.QuerySelector("strong").TextContent == subject);
        for (int i = 0; i < 5; i++)     // each download is the file alone, never followed by the page
        {
            browser.Page = page;        // a download leaves the browser on the case's page
            // The note element comes from the saved page, whose link ids stay valid once that page
            // is restored.
            await browser.Post(note.QuerySelector("a[id*='annotationDownloadCall']").Id);
            Assert.Equal("scan.pdf", browser.Response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(bytes, await browser.Response.Content.ReadAsByteArrayAsync());
        }
    }

    [Fact]
    public async Task ABlockedFileTypeIsRefused()
    {
        // Both spellings must be refused, so the extension check must ignore case.
        foreach (string fileName in new[] { "tool.exe", "TOOL.EXE" })
        {
            string subject = "Tool " + Guid.NewGuid();
            var browser = await AddNote(subject, fileName, new byte[] { 77, 90 });
            Assert.Equal("Invalid file", browser.Text("span_addNote_message"));
            // A refused file must leave no note behind on the case.
            Assert.DoesNotContain(subject, browser.Find("div_Note_Wrapper").TextContent);
        }
    }

    [Fact]
    public async Task AFileOverTheSizeLimitIsRefused()
    {
        string settings = File.ReadAllText(Path.Combine(Site.Root, "stubs/CrmService/settings.json"));
        // MaxFileSize is read as a quoted number from the service's settings, and the file is made
        // one byte larger: a limit of 1000 gives a 1001-byte file. If the pattern does not match,
        // int.Parse fails on the empty capture.
        string max = Regex.Match(settings, "\"MaxFileSize\": \"(\\d+)\"").Groups[1].Value;
        string subject = "Big " + Guid.NewGuid();
        var browser = await AddNote(subject, "big.txt", new byte[int.Parse(max) + 1]);
        Assert.Equal("File size exceed the limits of " + max, browser.Text("span_addNote_message"));
        Assert.DoesNotContain(subject, browser.Find("div_Note_Wrapper").TextContent);
    }

    [Fact]
    public async Task AProfileEditIsSavedAndShownOnReopening()
    {
        var browser = await PortalTests.SignIn(site);
        await browser.Post("linkStandAloneUser");
        // The user name and email boxes are disabled, so the profile form cannot change them.
        Assert.True(browser.Find("txt_new_username").HasAttribute("disabled"));
        Assert.True(browser.Find("txt_emailaddress1").HasAttribute("disabled"));
        // A random number makes the new phone visibly differ from the old one, which is kept so
        // the last line can restore it for the other tests.
        string phone = browser.Find("txt_telephone1").GetAttribute("value"), newPhone = "555-" + new Random().Next(1000, 9999);
        await browser.Post("btnSubmitProfile", new() { ["txt_telephone1"] = newPhone });
        Assert.Equal("Profile updated successfully.", browser.Text("sucmsg_pro"));
        await browser.Post("linkProfile");      // My Profile on the page that shows the saved profile
        Assert.Equal(newPhone, browser.Find("txt_telephone1").GetAttribute("value"));

        await browser.Post("btnCancelProfile");
        // Cancel closes the profile form and shows the dashboard.
        Assert.Contains("display:block", browser.Find("divDashboard").GetAttribute("style"));
        await browser.Post("linkStandAloneUser");
        Assert.Equal(newPhone, browser.Find("txt_telephone1").GetAttribute("value"));
        Assert.Equal("ann.smith@contoso.example", browser.Find("txt_emailaddress1").GetAttribute("value"));
        await browser.Post("btnSubmitProfile", new() { ["txt_telephone1"] = phone });
    }

    [Fact]
    public async Task APasswordChangeLetsTheContactSignInWithTheNewPasswordAndNotTheOld()
    {
        var browser = await PortalTests.SignIn(site, "bob", "Basic@456");
        await browser.Post("linkStandAloneUser");
        // Only the new-password box is posted; the other profile fields keep their current values.
        await browser.Post("btnSubmitProfile", new() { ["txt_new_password"] = "Changed#789" });
        Assert.Equal("Profile updated successfully.", browser.Text("sucmsg_pro"));
        try
        {
            var old = await PortalTests.SignIn(site, "bob", "Basic@456");
            Assert.Equal("Invalid user name or password", old.Text("divMessage"));
            var changed = await PortalTests.SignIn(site, "bob", "Changed#789");
            Assert.Equal("Bob Jones", changed.Text("linkStandAloneUser"));
        }
        finally
        {
            await browser.Post("btnSubmitProfile", new() { ["txt_new_password"] = "Basic@456" });
        }
    }
}
