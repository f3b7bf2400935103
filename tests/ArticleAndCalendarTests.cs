// Knowledge-base articles and the calendar (portal page and PortalCalendar), through the real site.
// The calendar's client script (Assets/JS/app.js) is stood in for by the posts it makes: a click on an event puts its
// url into assignedIDHiddenInput and clicks btnLink; a click on a day puts the date into select_date_module.
using System.Text.Json;
using Xunit;

/// <summary>
/// Every SignIn here reuses the admin setup cached under Setup, so tests that only read can run in
/// any order.
/// </summary>
[Collection("site")]
public class ArticleAndCalendarTests
{
    /// <summary>
    /// Distinct colours let the colour of each event show which module it came from.
    /// </summary>
    const string AppointmentColor = "#1a2b3c", PhoneCallColor = "#4d5e6f";
    // site.Template is the cache key of the last admin setup; a key of our own makes the next Configure save again.
    const string Setup = "StandAlone, 5 a page, calendar colours";
    readonly Site site;

    public ArticleAndCalendarTests(Site site)
    {
        this.site = site;
    }

    // Five records a page (the six seed articles make two pages) and the admin's calendar colours.
    async Task<Browser> SignIn(string user = "ann", string password = "Portal@123")
    {
        // AdminTests.Save clears site.Template, so Setup is written only after the extra save has
        // succeeded; if the check fails, the next call starts over.
        if (site.Template != Setup)
        {
            await AdminTests.Configure(site);
            var admin = await AdminTests.Save(site, new() { ["txtRecordPerPage"] = "5", ["txtAppointmentCallColor"] = AppointmentColor, ["txtPhoneCallColor"] = PhoneCallColor });
            Assert.Contains("Updated Successfully", admin.Text("id_Strong_Error_Message"));
            site.Template = Setup;
        }
        var browser = new Browser();
        await browser.Get(site.Url());
        await browser.Post("btnLogin", new() { ["txtUserName"] = user, ["txtPassword"] = password });
        return browser;
    }

    static async Task OpenArticles(Browser browser)
    {
        // The menu link posts back under its element id, so posting that id is the same as
        // clicking View for knowledge-base articles.
        await browser.Post(browser.Page.QuerySelector("a[customdata=view_kbarticle]").Id);
    }

    /// <summary>
    /// The titles come in document order, which is the order the page lists the articles.
    /// </summary>
    static string[] Titles(Browser browser) => browser.Page.QuerySelectorAll(".scp-article summary").Select(s => s.TextContent).ToArray();

    /// <summary>
    /// The calendar's events are read from the JSON in label_json. GetProperty throws if an event
    /// lacks any of the five fields, so a missing field fails the test.
    /// </summary>
    static (string url, string title, string start, string end, string color)[] Events(Browser browser)
    {
        return JsonDocument.Parse(browser.Text("label_json")).RootElement.EnumerateArray()
            .Select(e => (e.GetProperty("url").GetString(), e.GetProperty("title").GetString(), e.GetProperty("start").GetString(), e.GetProperty("end").GetString(), e.GetProperty("backgroundColor").GetString())).ToArray();
    }

    [Fact]
    public async Task ArticlesShowTheirCategoryAndDateAndAreFilteredByCategory()
    {
        var browser = await SignIn();
        await OpenArticles(browser);
        var categories = browser.Find("ddl_Article_Category").QuerySelectorAll("option");
        // "All Categories" must come first, followed by the seed's categories in alphabetical
        // order.
        Assert.Equal(new[] { "All Categories", "Billing", "Shipping", "Technical Support" }, categories.Select(o => o.TextContent));
        Assert.Equal(5, Titles(browser).Length);
        // These are the divs of all articles in document order; the first two are taken as the
        // first article's category-and-date line and its text.
        var first = browser.Page.QuerySelectorAll(".scp-article div");
        Assert.Equal("Tracking a shipment", Titles(browser)[0]);
        Assert.Equal("Shipping - 10/20/2026 12:00 PM", first[0].TextContent.Trim());
        Assert.Contains("The tracking number is in the note", first[1].TextContent);

        // The filter posts the option's value and not its visible text, so the value is looked up
        // by its text.
        await browser.Post("search_article", new() { ["ddl_Article_Category"] = categories.First(o => o.TextContent == "Billing").GetAttribute("value") });
        Assert.Equal(new[] { "Changing the billing address", "Reading your invoice" }, Titles(browser));
    }

    [Fact]
    public async Task ArticlesAreFoundBySearchAndClearShowsThemAll()
    {
        var browser = await SignIn();
        await OpenArticles(browser);
        await browser.Post("search_article", new() { ["txtSearchArticle"] = "invoice" });
        Assert.Equal(new[] { "Reading your invoice" }, Titles(browser));

        await browser.Post("clear_article");
        Assert.Equal(5, Titles(browser).Length);
        // Clear empties the search box as well as the filter; ?? "" treats a missing value
        // attribute as empty.
        Assert.Empty(browser.Find("txtSearchArticle").GetAttribute("value") ?? "");
    }

    [Fact]
    public async Task ArticlesNextShowsTheSecondPageAndPreviousTheFirst()
    {
        var browser = await SignIn();
        await OpenArticles(browser);
        var firstPage = Titles(browser);
        await browser.Post("btnSelectRightArticlePage");
        // Six articles at five a page leave one on page two, and Next is disabled there because it
        // is the last page.
        Assert.Equal(new[] { "How to reset your portal password" }, Titles(browser));
        Assert.True(browser.Find("btnSelectRightArticlePage").HasAttribute("disabled"));

        await browser.Post("btnSelectLeftArticlePage");
        Assert.Equal(firstPage, Titles(browser));
    }

    // The seed's tasks, phone calls and appointments regarding the contact or its account, in the admin's colours
    // (the admin has no task colour: tasks take FullCalendar's own); a role sees only the activity modules it may.
    [Fact]
    public async Task CalendarEventsAreTheRolesSeedActivitiesInTheAdminsColours()
    {
        string text = File.ReadAllText(Path.Combine(Site.Root, "stubs/CrmService/seed.json"));
        // Substring skips whatever comes before the first brace of the file, so only the JSON is
        // parsed.
        var records = JsonDocument.Parse(text.Substring(text.IndexOf('{'))).RootElement.GetProperty("records");
        var colors = new Dictionary<string, string> { ["appointment"] = AppointmentColor, ["phonecall"] = PhoneCallColor, ["task"] = "" };
        // ann's role may see all three activity modules, while bob's may see only appointments.
        foreach (var (user, password, modules) in new[] { ("ann", "Portal@123", new[] { "appointment", "phonecall", "task" }), ("bob", "Basic@456", new[] { "appointment" }) })
        {
            var contact = records.GetProperty("contact").EnumerateArray().First(c => c.TryGetProperty("new_username", out var name) && name.GetString() == user);
            // An activity counts as the contact's when it regards the contact itself or the
            // contact's parent account.
            var mine = new[] { contact.GetProperty("contactid").GetString(), contact.GetProperty("parentcustomerid").GetProperty("Id").GetString() };
            // Each expected event is built the way the page builds it: the url is
            // module##activityid, and the T in the times becomes a space, so "2026-12-23T10:00:00"
            // becomes "2026-12-23 10:00:00".
            var expected = modules.SelectMany(m => records.GetProperty(m).EnumerateArray()
                .Where(r => mine.Contains(r.GetProperty("regardingobjectid").GetProperty("Id").GetString()))
                .Select(r => (m + "##" + r.GetProperty("activityid").GetString(), r.GetProperty("subject").GetString(),
                    r.GetProperty("scheduledstart").GetString().Replace('T', ' '), r.GetProperty("scheduledend").GetString().Replace('T', ' '), colors[m]))).ToArray();

            var browser = await SignIn(user, password);
            await browser.Post("a_calendar");
            var events = Events(browser);
            // Without this check, empty seed data would let both Assert.All calls pass without
            // testing anything.
            Assert.NotEmpty(expected);
            Assert.All(expected, e => Assert.Contains(e, events));
            // The colour is looked up by the url's module prefix, so an event from any other
            // module throws KeyNotFoundException.
            Assert.All(events, e => Assert.Equal(colors[e.url.Split("##")[0]], e.color));
            Assert.Contains("display:block", browser.Find("div_Calendar_Wrapper").GetAttribute("style"));
            Assert.Contains(AppointmentColor, browser.Find("span_meeting_color").GetAttribute("style"));
            Assert.Contains(PhoneCallColor, browser.Find("span_phoneCall_color").GetAttribute("style"));
        }
    }

    [Fact]
    public async Task AClickOnAnEventOfThePortalPagesCalendarOpensItsRecord()
    {
        var browser = await SignIn();
        await browser.Post("a_calendar");
        var appointment = Events(browser).First(e => e.title == "Quarterly service review");
        // This posts the event's url the same way the calendar script does when an event is
        // clicked.
        await browser.Post("btnLink", new() { ["assignedIDHiddenInput"] = appointment.url });
        Assert.Equal("Appointment", browser.Text("header_Record_View"));
        Assert.Contains("Quarterly service review", browser.Find("record_View_Title").TextContent);
    }

    [Fact]
    public async Task PortalCalendarShowsTheSameEventsAndAClickOpensTheRecordInThePortalPage()
    {
        var browser = await SignIn();
        await browser.Post("a_calendar");
        // The url lists are sorted, so the two calendars may order their events differently.
        var pageEvents = Events(browser).Select(e => e.url).Order().ToArray();
        await browser.Get(site.Url("?ctl=portal_calendar"));
        var events = Events(browser);
        Assert.Equal(pageEvents, events.Select(e => e.url).Order());

        await browser.Post("btnLink", new() { ["assignedIDHiddenInput"] = events.First(e => e.title == "Call about the printer").url });
        // PortalCalendar sends the click on to the portal page (ctl=portal_mainpage), which opens
        // the record there.
        Assert.EndsWith("ctl=portal_mainpage", browser.Address);
        Assert.Equal("Phone Call", browser.Text("header_Record_View"));
        Assert.Contains("Call about the printer", browser.Find("record_View_Title").TextContent);
    }

    [Fact]
    public async Task AddingAnEventOnADateOpensTheFormWithTheStartDateAndSaveOrCancelReturnToTheCalendar()
    {
        var browser = await SignIn();
        await browser.Post("a_calendar");
        // The start box gets the clicked date exactly as posted, whether a bare date here or a
        // date with a time below.
        await browser.Post("addNewEvent", new() { ["select_date_module"] = "2026-12-22", ["ddlModules"] = "phonecall" });
        Assert.Equal("2026-12-22", browser.Find("txtDate_scheduledstart").GetAttribute("value"));
        Assert.Equal("Phone Call", browser.Text("h3_Add"));
        await browser.Post("btnCancel");
        Assert.Equal("Calendar", browser.Text("bdcr_module_link"));
        Assert.Contains("display:block", browser.Find("div_Calendar_Wrapper").GetAttribute("style"));

        // A fresh Guid makes the subject unique, so Single finds exactly one event even though the
        // data is shared with earlier runs.
        string subject = "Visit booked from the calendar " + Guid.NewGuid();
        await browser.Post("addNewEvent", new() { ["select_date_module"] = "2026-12-23 10:00", ["ddlModules"] = "appointment" });
        Assert.Equal("2026-12-23 10:00", browser.Find("txtDate_scheduledstart").GetAttribute("value"));
        // Only the subject and the end are posted; the start comes from the value the form was
        // opened with.
        await browser.Post("btnSubmit", new() { ["txt_subject"] = subject, ["txtDate_scheduledend"] = "2026-12-23 11:00" });
        Assert.Equal("Calendar", browser.Text("bdcr_module_link"));
        var added = Events(browser).Single(e => e.title == subject);
        // In the event JSON the times carry seconds, so the posted "10:00" comes back as
        // "10:00:00".
        Assert.Equal(("2026-12-23 10:00:00", "2026-12-23 11:00:00", AppointmentColor), (added.start, added.end, added.color));
    }
}
