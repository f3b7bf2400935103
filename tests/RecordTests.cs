// Portal records (001_CustomerPortal): list with paging, search and sort, a record's detail, add, edit and delete, through the real site.
using Xunit;

/// <summary>
/// Joins the xUnit collection "site", so the classes in it share one running Site and its data and
/// do not run in parallel. Cases added here stay for later tests, which is why each added title
/// carries a fresh Guid.
/// </summary>
[Collection("site")]
public class RecordTests
{
    readonly Site site;

    public RecordTests(Site site)
    {
        this.site = site;
    }

    // Clicks the element whose CustomData is the given value (menu options, column headers).
    static Task Click(Browser browser, string customData) => browser.Post(browser.Page.QuerySelector($"[customdata='{customData}']").Id);

    /// <summary>
    /// Reads the trimmed second cell of each body row of the list table. The tests treat that
    /// column as the title, so a change of column order breaks every title check.
    /// </summary>
    static List<string> Titles(Browser browser) => browser.Page.QuerySelectorAll("table.scp-table tbody tr").Select(r => r.Children[1].TextContent.Trim()).ToList();

    /// <summary>
    /// Signs in and opens the list whose menu option has CustomData view_incident.
    /// </summary>
    static async Task<Browser> CasesOf(string user, string password, Site site)
    {
        var browser = await PortalTests.SignIn(site, user, password);
        await Click(browser, "view_incident");
        return browser;
    }

    // Ann adds a case with the given title and finds it by search: the browser is left on the list showing it.
    static async Task<Browser> AddCase(Site site, string title)
    {
        var browser = await CasesOf("ann", "Portal@123", site);
        // Opens the empty add form. The keys posted next are id suffixes that Browser.Post matches
        // to the form's fields.
        await browser.Post("linkListViewAddButton");
        // A checkbox key set to "true" posts it as checked. Select values are posted exactly as
        // given.
        await browser.Post("btnSubmit", new() { ["txt_title"] = title, ["ddl_prioritycode"] = "1", ["ddl_primarycontactid"] = "c0a70000-0000-4000-8000-000000000003##contact",
            ["txtDate_followupby"] = "12/24/2026 10:30", ["check_isescalated_0"] = "true", ["txt_description"] = "Added by a test" });
        Assert.Equal("Case created successfully.", browser.Text("id_span_view_message"));
        // The unique title narrows the list to this one case, so exactly one row is expected.
        await browser.Post("linkSearchList", new() { ["txtSearchName"] = title });
        Assert.Equal(new[] { title }, Titles(browser));
        return browser;
    }

    [Fact]
    public async Task TheListPagesSearchesAndSorts()
    {
        var browser = await CasesOf("ann", "Portal@123", site);
        var first = Titles(browser);
        // The opening page has ten rows. After btnPageClick_1 that button is disabled, and its
        // rows share no title with these.
        Assert.Equal(10, first.Count);
        await browser.Post("btnPageClick_1");
        Assert.True(browser.Find("btnPageClick_1").HasAttribute("disabled"));
        Assert.NotEmpty(Titles(browser));
        Assert.Empty(Titles(browser).Intersect(first));

        await browser.Post("linkSearchList", new() { ["txtSearchName"] = "printer" });
        Assert.NotEmpty(Titles(browser));
        // Each row left must contain the searched word, ignoring case.
        Assert.All(Titles(browser), t => Assert.Contains("printer", t, StringComparison.OrdinalIgnoreCase));

        await browser.Post("linkClearSearch");
        // The search is cleared so the sort runs over the whole list. After each header click the
        // list must equal its own ascending, then descending, OrdinalIgnoreCase sort, so the
        // server's order must agree with that comparer for these titles.
        await Click(browser, "_##title##both");
        Assert.Equal(Titles(browser).Order(StringComparer.OrdinalIgnoreCase), Titles(browser));
        await Click(browser, "_##title##desc");
        Assert.Equal(Titles(browser).OrderDescending(StringComparer.OrdinalIgnoreCase), Titles(browser));
    }

    [Fact]
    public async Task AnOrdersDetailShowsItsLinesAndTotals()
    {
        var browser = await PortalTests.SignIn(site);
        await Click(browser, "view_salesorder");
        await browser.Post("linkSearchList", new() { ["txtSearchName"] = "New laptops for the sales team" });
        await browser.Post("RecordlinkOptionView_0");

        // The detail field shows the total without a thousands separator, while the lines table
        // below writes $4,716.33.
        Assert.Equal("$4716.33", browser.Text("span_Detail_Col_totalamount"));
        var lines = browser.Find("table_reference").QuerySelectorAll("tr").Select(r => r.TextContent.Trim()).ToList();
        Assert.Contains(lines, l => l.StartsWith("Laptop Pro 14"));
        Assert.Contains(lines, l => l.StartsWith("Docking Station"));
        // The last four rows are the summary: 4,466.97 minus 100.00 discount plus 349.36 tax gives
        // 4,716.33.
        Assert.Equal(new[] { "Subtotal : $4,466.97", "Discount : $100.00", "Tax : $349.36", "Grand Total : $4,716.33" }, lines.TakeLast(4));
        Assert.Contains("display:none", browser.Find("linkEdit_Record_View").GetAttribute("style"));
    }

    [Fact]
    public async Task AContactAddsACase()
    {
        string title = "Added case " + Guid.NewGuid();
        var browser = await AddCase(site, title);
        await browser.Post("RecordlinkOptionView_0");
        // Each field is compared with what AddCase posted; priority code 1 shows as High and the
        // checked escalation box as Yes.
        Assert.Equal(title, browser.Text("span_Detail_Col_title"));
        Assert.Equal("High", browser.Text("span_Detail_Col_prioritycode"));
        Assert.Equal("Carol White", browser.Text("span_Detail_Col_primarycontactid"));
        // The 24-hour time that AddCase posted comes back in 12-hour form with AM.
        Assert.Equal("12/24/2026 10:30 AM", browser.Text("span_Detail_Col_followupby"));
        Assert.Equal("Yes", browser.Text("span_Detail_Col_isescalated"));
        // No customer was posted; the page shows the signed-in contact's name here.
        Assert.Equal("Ann Smith", browser.Text("span_Detail_Col_customerid"));
    }

    [Fact]
    public async Task AContactEditsACase()
    {
        string title = "Edited case " + Guid.NewGuid();
        var browser = await AddCase(site, title);
        // The edit form must come filled with the added title and with the escalation box checked.
        await browser.Post("RecordlinkOptionEdit_0");
        Assert.Equal(title, browser.Find("txt_title").GetAttribute("value"));
        Assert.True(browser.Find("check_isescalated_0").HasAttribute("checked"));

        // Only three fields are overridden. Every other field, such as the description, is posted
        // with the value the form was filled with, which the last check confirms. The "false" key
        // leaves the checkbox out of the post.
        await browser.Post("btnSubmit", new() { ["txt_title"] = title + " (changed)", ["ddl_prioritycode"] = "3", ["check_isescalated_0"] = "false" });
        Assert.Equal("Case updated successfully.", browser.Text("id_span_view_message"));
        // The original title is a substring of the changed one, so this search still finds the
        // edited case.
        await browser.Post("linkSearchList", new() { ["txtSearchName"] = title });
        await browser.Post("RecordlinkOptionView_0");
        Assert.Equal(title + " (changed)", browser.Text("span_Detail_Col_title"));
        Assert.Equal("Low", browser.Text("span_Detail_Col_prioritycode"));
        Assert.Equal("No", browser.Text("span_Detail_Col_isescalated"));
        Assert.Equal("Added by a test", browser.Text("span_Detail_Col_description"));
    }

    [Fact]
    public async Task AContactDeletesACaseAfterConfirming()
    {
        string title = "Deleted case " + Guid.NewGuid();
        var browser = await AddCase(site, title);
        // confirm_value carries the answer to the delete prompt. With No, the case stays and the
        // list still shows its one row.
        await browser.Post("RecordlinkOptionDelete_0", new() { ["confirm_value"] = "No" });
        Assert.Equal(new[] { title }, Titles(browser));

        await browser.Post("RecordlinkOptionView_0");
        await browser.Post("linkDelete_Record_View", new() { ["confirm_value"] = "Yes" });
        Assert.Equal("Case deleted successfully.", browser.Text("id_span_view_message"));
        await browser.Post("linkSearchList", new() { ["txtSearchName"] = title });
        Assert.True(browser.Shown("id_NoListRecordFound"));
    }

    [Fact]
    public async Task ACaseWithoutItsRequiredTitleIsRefused()
    {
        var browser = await CasesOf("ann", "Portal@123", site);
        await browser.Post("linkListViewAddButton");
        // the browser refuses the post: Save validates group vg_save, whose required validator watches the title
        string script = browser.Page.Source.Text;
        Assert.Contains("vg_save", browser.Find("btnSubmit").GetAttribute("onclick"));
        Assert.Contains("View_validation_req_title.controltovalidate = \"View_txt_title\";", script);
        Assert.Contains("View_validation_req_title.evaluationfunction = \"RequiredFieldValidatorEvaluateIsValid\";", script);
        Assert.Contains("View_validation_req_title.validationGroup = \"vg_save\";", script);
    }

    [Fact]
    public async Task ASearchWithNoMatchShowsNoRecords()
    {
        var browser = await CasesOf("ann", "Portal@123", site);
        await browser.Post("linkSearchList", new() { ["txtSearchName"] = "no such case " + Guid.NewGuid() });
        Assert.True(browser.Shown("id_NoListRecordFound"));
        Assert.Equal("No Record(s) Found.", browser.Text("id_NoListRecordFound"));
        Assert.Contains("display:none", browser.Find("divListView").GetAttribute("style"));
    }

    [Fact]
    public async Task ADeleteTheRoleLacksIsRefusedWithTheServiceMessage()
    {
        // This user's role may not add or delete, so the add button and the view's delete link are
        // rendered but hidden.
        var browser = await CasesOf("bob", "Basic@456", site);
        Assert.Contains("display:none", browser.Find("linkListViewAddButton").GetAttribute("style"));
        await browser.Post("RecordlinkOptionView_0");
        Assert.Contains("display:none", browser.Find("linkDelete_Record_View").GetAttribute("style"));

        // Post ignores display, so the hidden link is posted anyway. The server must refuse it
        // with an error-class message and show the list again.
        await browser.Post("linkDelete_Record_View", new() { ["confirm_value"] = "Yes" });
        Assert.Equal("You do not have permission to delete this Case", browser.Text("id_span_view_message"));
        Assert.Equal("error", browser.Find("id_span_view_message").ClassName);
        Assert.True(browser.Shown("div_ListView_Wrapper"));
    }

    [Fact]
    public async Task AnEditTheRoleLacksOpensNoForm()
    {
        var browser = await CasesOf("bob", "Basic@456", site);
        Assert.Contains("display:none", browser.Find("RecordlinkOptionEdit_0").ParentElement.GetAttribute("style"));
        // The edit link sits in a hidden parent. Posting it anyway must open no form and leave no
        // element whose id ends in _txt_title.
        await browser.Post("RecordlinkOptionEdit_0");
        Assert.False(browser.Shown("divAddEditForm"));
        Assert.Empty(browser.Page.QuerySelectorAll("[id$='_txt_title']"));
    }
}
