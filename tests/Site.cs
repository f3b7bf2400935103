// Test harness: starts the program as the README start does (start.sh) on free ports with its own data
// folder, and drives its pages over HTTP as a browser does.
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Xunit;

/// <summary>
/// xUnit builds one Site for the "site" collection and disposes it after the collection's last
/// test, so the program runs once for all those tests.
/// </summary>
public sealed class Site : IDisposable
{
    /// <summary>
    /// Found by walking up from the test binaries' folder to the first folder that holds start.sh.
    /// </summary>
    public static readonly string Root = FindRoot();
    public readonly string DataDir = Directory.CreateTempSubdirectory("portal-data").FullName;
    /// <summary>
    /// Picked once in the constructor. Start reuses them, so a Stop then Start brings the site back
    /// on the same URLs and data folder.
    /// </summary>
    public int SitePort, CrmPort, SqlPort, FcgiPort;
    public string Template;     // the portal template the admin settings were last saved with
    Process process;

    public Site()
    {
        SitePort = FreePort();
        CrmPort = FreePort();
        SqlPort = FreePort();
        FcgiPort = FreePort();
        Start();
    }

    public string Url(string query = "") => $"http://127.0.0.1:{SitePort}/Default.aspx{query}";
    public string CrmUrl => $"http://127.0.0.1:{CrmPort}";

    public void Start()
    {
        // Runs start.sh with bash from Root, passing the four ports and the data folder through
        // the environment.
        var info = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        info.Environment["SITE_PORT"] = SitePort.ToString();
        info.Environment["CRM_PORT"] = CrmPort.ToString();
        info.Environment["SQL_PORT"] = SqlPort.ToString();
        info.Environment["FCGI_PORT"] = FcgiPort.ToString();
        info.Environment["DATA_DIR"] = DataDir;
        process = Process.Start(info);
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
        process.BeginErrorReadLine();
        string line;
        // Blocks until a stdout line contains "Admin", which is taken as the sign the site is up.
        // A null line means the script ended first.
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Admin"))
        {
        }
        if (line == null)
        {
            throw new Exception("start.sh ended before the site was up");
        }
        // Keeps draining stdout so the script cannot stall on a full pipe.
        Task.Run(() => process.StandardOutput.ReadToEnd());
    }

    public void Stop()
    {
        // Sends SIGTERM through kill, then allows 30 seconds before killing the process and its
        // whole tree.
        Process.Start("kill", "-TERM " + process.Id).WaitForExit();
        if (!process.WaitForExit(30000))
        {
            process.Kill(true);
        }
    }

    public void Dispose()
    {
        Stop();
        Directory.Delete(DataDir, true);
    }

    static int FreePort()
    {
        // Binding to port 0 lets the OS pick a free port, which is read back and released for
        // start.sh to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "start.sh")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site>
{
}

// A browser's part: keeps cookies, follows redirects, and posts the page's form with every field it holds.
public class Browser
{
    /// <summary>
    /// Each Browser has its own cookie container and so keeps its own session. The default handler
    /// follows redirects.
    /// </summary>
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public Browser()
    {
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
    }
    public IHtmlDocument Page;
    /// <summary>
    /// Load replaces Page and Address on every answer. Post needs a loaded page, since it reads the
    /// form and resolves the action against Address.
    /// </summary>
    public string Address;
    public HttpResponseMessage Response;     // the last answer, e.g. a download's bytes and headers

    public async Task<IHtmlDocument> Get(string url)
    {
        return await Load(await client.GetAsync(url));
    }

    // Posts the form as the browser does when the control whose id ends with `submitter` is used: a button
    // posts its own name, anything else posts back through __EVENTTARGET.
    public async Task<IHtmlDocument> Post(string submitter, Dictionary<string, string> values = null, Dictionary<string, (string name, byte[] bytes)> files = null, string argument = "")
    {
        var form = new MultipartFormDataContent();
        var button = Find(submitter);
        // Takes the event target from a __doPostBack('...') or PostBackOptions("...") call in href
        // or onclick; for example, javascript:__doPostBack('ctl00$list$link','') yields
        // ctl00$list$link.
        var postBack = Regex.Match(button.GetAttribute("href") + button.GetAttribute("onclick"), @"(?:__doPostBack\('|PostBackOptions\("")([^'""]*)");
        // A submit input posts its own name and value and leaves __EVENTTARGET empty. Other
        // controls post back through the target found above, or through their name when no such
        // call is found.
        string target = button is IHtmlInputElement input && input.Type == "submit" ? null : postBack.Success ? postBack.Groups[1].Value : button.GetAttribute("name");
        // Only the first form is posted. Nameless or disabled elements are skipped, as a browser
        // skips them.
        foreach (var element in Page.Forms[0].Elements)
        {
            string name = element.GetAttribute("name");
            if (name == null || element.HasAttribute("disabled"))
                continue;
            // A key applies when the element's id equals it or ends with "_" plus it. Values are
            // searched before files.
            string id = Suffix(values, element) ?? Suffix(files, element);
            switch (element)
            {
                case IHtmlInputElement i when i.Type == "file":
                    // With no file given, an empty part with an empty file name is posted.
                    var file = id == null ? ("", new byte[0]) : files[id];
                    var part = new ByteArrayContent(file.Item2);
                    part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = $"\"{name}\"", FileName = $"\"{file.Item1}\"" };
                    form.Add(part);
                    continue;
                case IHtmlInputElement i when i.Type == "checkbox" || i.Type == "radio":
                    // A given value of "true" checks the box and any other value unchecks it. A
                    // checked box posts its value attribute, or "on" when it has none.
                    bool check = id != null ? values[id] == "true" : i.IsChecked;
                    if (check) form.Add(new StringContent(i.GetAttribute("value") ?? "on"), name);
                    continue;
                case IHtmlInputElement i when i.Type == "submit" || i.Type == "button":
                    if (i == button) form.Add(new StringContent(i.Value), name);
                    continue;
                case IHtmlSelectElement select:
                    // A given select value is split on commas, so a multi-select gets one part per
                    // value under the same name.
                    var chosen = id != null ? values[id].Split(',') : select.Options.Where(o => o.IsSelected).Select(o => o.Value).ToArray();
                    foreach (var value in chosen) form.Add(new StringContent(value), name);
                    continue;
                case IHtmlInputElement i when name == "__EVENTTARGET":
                    form.Add(new StringContent(target ?? ""), name);
                    continue;
                case IHtmlInputElement i when name == "__EVENTARGUMENT":
                    form.Add(new StringContent(argument), name);
                    continue;
            }
            // Remaining inputs, hidden ones included, and textareas post the given value or the
            // one they hold.
            string text = id != null ? values[id] : element is IHtmlTextAreaElement area ? area.Value : ((IHtmlInputElement)element).Value ?? "";
            form.Add(new StringContent(text), name);
        }
        string action = new Uri(new Uri(Address), Page.Forms[0].GetAttribute("action")).ToString();
        return await Load(await client.PostAsync(action, form));
    }

    public IElement Find(string id)
    {
        // Takes the first element in document order whose id matches exactly or ends with "_" plus
        // the id, so btnSubmit also finds View_btnSubmit.
        return Page.QuerySelectorAll("[id]").FirstOrDefault(e => e.Id == id || e.Id.EndsWith("_" + id))
            ?? throw new Exception("no element " + id + " in " + Address);
    }

    public string Text(string id) => Find(id).TextContent.Trim();

    // Shown as the page's own style says: an inline display wins over the markup's hidden class.
    public bool Shown(string id)
    {
        string style = Find(id).GetAttribute("style") ?? "";
        // && binds tighter than ||, so an inline display:block counts as shown even with the
        // scp-hidden class. Otherwise either display:none or that class hides the element.
        return style.Contains("display:block") || !style.Contains("display:none") && !Find(id).ClassList.Contains("scp-hidden");
    }

    static string Suffix<T>(Dictionary<string, T> map, IElement element)
    {
        return map?.Keys.FirstOrDefault(k => element.Id == k || (element.Id ?? "").EndsWith("_" + k));
    }

    async Task<IHtmlDocument> Load(HttpResponseMessage response)
    {
        // This is the final address after redirects, so a relative form action resolves against
        // the page actually shown.
        Address = response.RequestMessage.RequestUri.ToString();
        Response = response;
        string html = await response.Content.ReadAsStringAsync();
        // Any non-success status fails the test, with the response body in the message.
        Assert.True(response.IsSuccessStatusCode, Address + " answered " + response.StatusCode + "\n" + html);
        Page = new HtmlParser().ParseDocument(html);
        return Page;
    }
}
