// Stands in for the CRM connector service, the product maker's server in front of Dynamics CRM that both modules
// POST to as {ServiceURL}/{method}. It answers the contract in shared/docs/crm-service-contract.md from CRM records
// kept in memory, loaded at start from seed.json; changes last until it stops. Settings are in settings.json.
// Usage: dotnet CrmService.dll <port>    (listens on http://127.0.0.1:<port>/; the two JSON files are looked up
// beside the dll, then in its parent folders, so stubs/CrmService/*.json are used without copying).
//
// Decisions the callers leave open:
// - Every answer is HTTP 200 with a JSON object. Every method checks the CRM credential: user name, password
//   (decrypted with AdminEncryptionKey) and organization URL (compared without /XRMServices/2011/Organization.svc).
// - The signed-in contact is Credential.Contactid and its role is the contact's new_rolecode. Rights always come
//   from that role, never from the request's RoleCode, which is missing on delete, edit-profile and checkpermission.
//   RoleCode "default" (sent by the calendar and the article-category lookup) means no role restriction: it lifts
//   the module check of reads (list, detail). Without it a read needs the module's "view" right, except the
//   contact's own record (profile), notes and order lines (read through their parent); list-lookup is not checked.
// - Scope: "mine" = the contact and its parent account. A record is visible when its own id or the lookup in its
//   entity's "link" field (seed.json) is one of them; notes and order lines through their "parent" record; entities
//   without link or parent (articles, subjects, products, currencies) are public. On add the link field is set to
//   the contact (the generic add's leading customerid item); posted values never change a link field.
// - Contacts' new_password is kept in plain text: edit-profile and login send it encrypted with PortalEncryptionKey
//   and it is decrypted; the generic add and update send it plain. It is never sent out, and an empty one is ignored.
// - Dates are stored as local "yyyy-MM-ddTHH:mm:ss", formatted and parsed with DateFormat and TimeFormat (invariant);
//   money is formatted as currency symbol + "0.00" without group separators.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

class CrmService
{
    static JsonObject Settings, Entities;
    static JsonArray Roles;
    static readonly Dictionary<string, List<JsonObject>> Records = new Dictionary<string, List<JsonObject>>();
    static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Numeric = { "Integer", "BigInt", "Decimal", "Double", "Money" };
    static readonly object Gate = new object();

    static void Main(string[] args)
    {
        Settings = Load("settings.json");
        JsonObject seed = Load("seed.json");
        Entities = seed["entities"].AsObject();
        Roles = seed["roles"].AsArray();
        foreach (var entity in Entities)
        {
            entity.Value["fields"].AsObject()["createdon"] ??= new JsonArray("DateTime", "Created On");
            Records[entity.Key] = new List<JsonObject>();
        }
        foreach (var list in seed["records"].AsObject())
        {
            Records[list.Key].AddRange(list.Value.AsArray().Select(r => r.AsObject()));
        }

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add("http://127.0.0.1:" + int.Parse(args[0]));
        app.Run(async context =>
        {
            string method = context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "";
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            JsonObject answer;
            lock (Gate)
            {
                try
                {
                    answer = Handle(method, body);
                }
                catch (Exception ex)
                {
                    answer = Fail(ex.Message);
                }
            }
            Console.WriteLine(method + ": " + Str(answer["CallDetail"]?["message"]));
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(answer.ToJsonString(Out));
        });
        Console.WriteLine("CrmService listening on http://127.0.0.1:" + args[0] + "/");
        app.Run();
    }

    static JsonObject Load(string name)
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, name);
            if (File.Exists(path))
            {
                return JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            }
        }
        throw new FileNotFoundException(name);
    }

    static JsonObject Handle(string method, string body)
    {
        var request = JsonNode.Parse(body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
        if (request == null)
        {
            return Fail("The request body is not a JSON object");
        }
        string error = CheckCredential(request["Credential"] as JsonObject ?? request);
        switch (method.ToLowerInvariant())
        {
            case "getfilepermissions":
                if (error != null)
                {
                    return new JsonObject { ["CallDetail"] = Call("401", error) };
                }
                return new JsonObject { ["MaxFileSize"] = Setting("MaxFileSize"), ["BlockedFileType"] = Setting("BlockedFileType"), ["CallDetail"] = Call("200", "success") };
            case "authentication":
                return error != null ? Fail(error) : Ok("Authentication successful");
            case "getroles":
                if (error != null)
                {
                    return Fail(error);
                }
                var modules = Roles.SelectMany(r => r["rights"].AsObject().Select(m => m.Key)).Distinct();
                JsonObject roles = Ok("success");
                roles["PostData"] = new JsonArray(Pair("default", string.Join(",", modules.Select(m => m + ":" + Str(Entities[m]["plural"])))));
                return roles;
            case "login":
                return error != null ? Fail(error) : Login(request);
            case "checkpermission":
                return error != null ? Fail(error) : CheckPermission(request);
            case "savedata":
                return error != null ? Fail(error) : SaveData(request);
        }
        return Fail("Unknown method " + method);
    }

    static string CheckCredential(JsonObject credential)
    {
        if (!string.Equals(Str(credential["Username"]), Setting("CrmUserName"), StringComparison.OrdinalIgnoreCase)
            || Decrypt(Str(credential["Password"]), Setting("AdminEncryptionKey")) != Setting("CrmPassword"))
        {
            return "Invalid CRM user name or password";
        }
        if (OrganizationUrl(Str(credential["Uri"])) != OrganizationUrl(Setting("OrganizationUrl")))
        {
            return "Invalid organization URL";
        }
        return null;
    }

    static string OrganizationUrl(string url)
    {
        url = (url ?? "").Trim().TrimEnd('/');
        const string service = "/XRMServices/2011/Organization.svc";
        if (url.EndsWith(service, StringComparison.OrdinalIgnoreCase))
        {
            url = url.Substring(0, url.Length - service.Length);
        }
        return url.TrimEnd('/').ToLowerInvariant();
    }

    static string Decrypt(string text, string keyText)
    {
        try
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.ASCII.GetBytes(keyText));
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), new byte[16]));
        }
        catch (Exception)
        {
            return null;
        }
    }

    // The contact of Credential.Contactid, its role and the ids its records are scoped to.
    static string SignedIn(JsonObject request, out JsonObject me, out JsonObject role, out HashSet<string> mine)
    {
        string id = Id(Str(request["Credential"]?["Contactid"]));
        me = Find("contact", id);
        role = me == null ? null : RoleOf(me);
        mine = new HashSet<string> { id ?? "" };
        if (me != null && me["parentcustomerid"] != null)
        {
            mine.Add(Str(me["parentcustomerid"]["Id"]));
        }
        return me == null ? "You do not have permission: unknown contact" : role == null ? "You do not have permission: no portal role" : null;
    }

    static JsonObject RoleOf(JsonObject contact)
    {
        return Roles.FirstOrDefault(r => Str(r["code"]) == Str(contact["new_rolecode"]))?.AsObject();
    }

    static bool Can(JsonObject role, string module, string right)
    {
        return role["rights"][module] is JsonArray rights && rights.Any(r => Str(r) == right);
    }

    static JsonObject Login(JsonObject request)
    {
        var post = PostList(request);
        string user = Value(post, "new_username"), password = Decrypt(Value(post, "new_password"), Setting("PortalEncryptionKey"));
        JsonObject me = Records["contact"].FirstOrDefault(c => !string.IsNullOrEmpty(user) && string.Equals(Str(c["new_username"]), user, StringComparison.OrdinalIgnoreCase));
        if (me == null || password == null || Str(me["new_password"]) != password)
        {
            return Fail("Invalid user name or password");
        }
        JsonObject role = RoleOf(me);
        if (role == null)
        {
            return Fail("No portal role is assigned to this contact");
        }
        string code = Str(role["code"]);
        var modules = new JsonArray();
        var rights = new JsonArray();
        var layouts = new JsonArray();
        foreach (var module in role["rights"].AsObject())
        {
            modules.Add(new JsonObject { ["Key"] = module.Key, ["Value"] = Str(Entities[module.Key]["label"]), ["DisplayName"] = Str(Entities[module.Key]["plural"]) });
            rights.Add(new JsonObject { [module.Key] = module.Value.DeepClone() });
            AddLayouts(layouts, code, module.Key, false);
        }
        if (role["rights"]["contact"] == null)
        {
            AddLayouts(layouts, code, "contact", true);
        }
        string rightsText = new JsonObject { [code] = rights }.ToJsonString(Out);
        var data = new JsonArray(new JsonObject { ["Accessible modules"] = modules, ["Accessible modulesRights"] = new JsonArray(Pair(code, rightsText)) });
        JsonObject answer = Ok("Login successful");
        answer["RoleCode"] = code;
        answer["ResponseData"] = data.ToJsonString(Out);
        answer["ListOfLayoutData"] = layouts;
        answer["DateFormat"] = Setting("DateFormat");
        answer["TimeFormat"] = Setting("TimeFormat");
        answer["PostData"] = new JsonArray(Pair("contactid", Str(me["contactid"])), Pair("fullname", Str(me["fullname"])));
        return answer;
    }

    static void AddLayouts(JsonArray layouts, string role, string module, bool profileOnly)
    {
        JsonNode meta = Entities[module];
        foreach (var (view, property) in new[] { ("ListView", "list"), ("EditView", "edit"), ("DetailView", "detail") })
        {
            if (meta[property] == null || profileOnly && view != "EditView")
            {
                continue;
            }
            string[] fields = Str(meta[property]).Split(',');
            var layout = new JsonObject { ["RoleCode"] = role, ["ModuleCode"] = module, ["DisplayType"] = view, ["Fields"] = FieldsText(module, fields), ["OptionsList"] = OptionsList(module, fields) };
            if (view == "ListView")
            {
                layout["Layout"] = new JsonArray(fields.Select(f => (JsonNode)Panel(module, f)).ToArray()).ToJsonString(Out);
                layout["PrimaryName"] = Str(meta["primary"]);
            }
            else
            {
                layout["Layout"] = Wrapper(module, fields, Str(meta["label"]) + " Details");
            }
            if (view == "DetailView" && meta["lines"] != null)
            {
                string[] lines = Str(meta["lines"]).Split(':');
                string[] lineFields = lines[1].Split(',');
                layout["HaveMasterDetail"] = true;
                layout["ReferenceEntity"] = lines[0];
                layout["RefLayout"] = Wrapper(lines[0], lineFields, "Line Items");
                layout["RefFields"] = FieldsText(lines[0], lineFields);
                layout["RefOptionsList"] = "[]";
            }
            layouts.Add(layout);
        }
    }

    static string FieldsText(string module, string[] fields)
    {
        return string.Join(",", fields) + ";" + string.Join(",", fields.Select(f => Type(module, f)));
    }

    static JsonObject Panel(string module, string field)
    {
        JsonArray spec = Spec(module, field);
        string type = Str(spec[0]), extra = spec.Count > 2 ? Str(spec[2]) : "";
        bool required = (Str(Entities[module]["required"]) ?? "").Split(',').Contains(field);
        return new JsonObject
        {
            ["name"] = field, ["label"] = field, ["label_value"] = Str(spec[1]), ["type"] = type, ["required"] = required, ["minval"] = "", ["maxval"] = "",
            ["lookup_entity"] = type == "DateTime" ? "" : extra, ["datetimeformat"] = type == "DateTime" ? (extra == "" ? "DateAndTime" : extra) : ""
        };
    }

    // PanelWrapper JSON: one panel, two fields a row.
    static string Wrapper(string module, string[] fields, string title)
    {
        var rows = new JsonArray();
        for (int i = 0; i < fields.Length; i += 2)
        {
            rows.Add(new JsonArray(fields.Skip(i).Take(2).Select(f => (JsonNode)Panel(module, f)).ToArray()));
        }
        return new JsonObject { ["panels"] = new JsonObject { ["general"] = new JsonObject { ["lable_value"] = title, ["rows"] = rows } } }.ToJsonString(Out);
    }

    // [{"field":{"0":{"Label":value},...}},...] for the Picklist fields.
    static string OptionsList(string module, string[] fields)
    {
        var list = new JsonArray();
        foreach (string field in fields.Where(f => Type(module, f) == "Picklist"))
        {
            var options = new JsonObject();
            foreach (var option in Entities[module]["options"][field].AsObject())
            {
                options[options.Count.ToString()] = new JsonObject { [option.Key] = option.Value.DeepClone() };
            }
            list.Add(new JsonObject { [field] = options });
        }
        return list.ToJsonString(Out);
    }

    static JsonObject CheckPermission(JsonObject request)
    {
        string error = SignedIn(request, out JsonObject me, out JsonObject role, out HashSet<string> mine);
        string module = Str(request["ModuleCode"]) ?? "", id = Id(Value(PostList(request), "id"));
        if (error != null || Entities[module] == null)
        {
            return Fail(error ?? "Unknown module " + module);
        }
        if (!(module == "contact" && id == Str(me["contactid"])) && !Can(role, module, "view"))
        {
            return Fail("You do not have permission to access " + Str(Entities[module]["plural"]));
        }
        JsonObject record = Find(module, id);
        if (record == null)
        {
            return Fail("Record not found");
        }
        return InScope(module, record, mine) ? Ok("success") : Fail("You do not have permission to access this record");
    }

    static JsonObject SaveData(JsonObject request)
    {
        string error = SignedIn(request, out JsonObject me, out JsonObject role, out HashSet<string> mine);
        string module = Str(request["ModuleCode"]) ?? "", type = (Str(request["DisplayType"]) ?? "").ToLowerInvariant();
        if (error != null || Entities[module] == null)
        {
            return Fail(error ?? "Unknown module " + module);
        }
        JsonNode meta = Entities[module];
        var post = PostList(request);
        string key = Str(meta["key"]), link = Str(meta["link"]), parent = Str(meta["parent"]), myId = Str(me["contactid"]);
        string label = Str(request["ModuleDisplayName"]) ?? Str(meta["label"]) ?? module;
        bool open = Str(request["RoleCode"]) == "default" || Can(role, module, "view") || parent != null;
        var fields = (Str(request["Fields"]) ?? "").Split(';')[0].Split(',').Select(f => f.Trim()).Where(f => f != "").Distinct().ToList();
        switch (type)
        {
            case "list":
                return open ? List(request, module, fields, mine) : Fail("You do not have permission to view " + Str(meta["plural"]));
            case "list-lookup":
                return ListLookup(fields, mine);
            case "detail":
                {
                    string by = Str(post.FirstOrDefault()?["Key"]), id = Id(Str(post.FirstOrDefault()?["Value"]));
                    if (!open && !(module == "contact" && id == myId))
                    {
                        return Fail("You do not have permission to view " + Str(meta["plural"]));
                    }
                    List<JsonObject> rows;
                    if (parent != null && by == "id")
                    {
                        rows = Visible(module, mine).Where(r => Str(r[parent]?["Id"]) == id).OrderBy(r => Str(r["createdon"])).ToList();
                    }
                    else
                    {
                        JsonObject record = Find(module, id);
                        rows = record != null && InScope(module, record, mine) ? new List<JsonObject> { record } : new List<JsonObject>();
                    }
                    return Answer(module, rows, fields, rows.Count);
                }
            case "add":
                {
                    if (!Can(role, module, "create"))
                    {
                        return Fail("You do not have permission to create " + label + " records");
                    }
                    var record = new JsonObject { [key] = Guid.NewGuid().ToString(), ["createdon"] = DateTime.Now.ToString("s") };
                    string invalid = Apply(module, record, post);
                    if (invalid != null)
                    {
                        return Fail(invalid);
                    }
                    if (link != null)
                    {
                        record[link] = new JsonObject { ["Id"] = myId, ["LogicalName"] = "contact" };
                    }
                    if (!InScope(module, record, mine))
                    {
                        return Fail("You do not have permission to add a " + label + " to this record");
                    }
                    foreach (string state in new[] { "statecode", "statuscode" })
                    {
                        if (record[state] == null && meta["options"]?[state] is JsonObject options)
                        {
                            record[state] = options.First().Value.DeepClone();
                        }
                    }
                    if (meta["autonumber"] != null)
                    {
                        string[] auto = Str(meta["autonumber"]).Split(':');
                        int last = Records[module].Select(r => Str(r[auto[0]]) ?? "").Where(n => n.StartsWith(auto[1])).Select(n => int.TryParse(n.Substring(auto[1].Length), out int i) ? i : 0).DefaultIfEmpty(1000).Max();
                        record[auto[0]] = auto[1] + (last + 1);
                    }
                    if (module == "annotation" && record["documentbody"] != null && record["filename"] == null)
                    {
                        record["filename"] = "attachment";
                    }
                    Records[module].Add(record);
                    JsonObject added = Ok(label + " created successfully.");
                    added["PostData"] = new JsonArray(Pair("id", Str(record[key])));
                    return added;
                }
            case "update":
            case "edit-profile":
                {
                    string id = Id(Value(post, "updateId"));
                    if (type == "edit-profile" ? module != "contact" || id != myId : !Can(role, module, "edit"))
                    {
                        return Fail("You do not have permission to edit " + (type == "edit-profile" ? "this profile" : label + " records"));
                    }
                    JsonObject record = Find(module, id);
                    if (record == null || !InScope(module, record, mine))
                    {
                        return Fail(label + " not found");
                    }
                    var password = post.FirstOrDefault(p => Str(p["Key"]) == "new_password" && !string.IsNullOrEmpty(Str(p["Value"])));
                    if (type == "edit-profile" && password != null)
                    {
                        password["Value"] = Decrypt(Str(password["Value"]), Setting("PortalEncryptionKey"));
                        if (password["Value"] == null)
                        {
                            return Fail("The new password could not be decrypted");
                        }
                    }
                    var copy = record.DeepClone().AsObject();
                    string invalid = Apply(module, copy, post);
                    if (invalid != null)
                    {
                        return Fail(invalid);
                    }
                    Records[module][Records[module].IndexOf(record)] = copy;
                    return Ok(type == "edit-profile" ? "Profile updated successfully." : label + " updated successfully.");
                }
            case "delete":
                {
                    string id = Id(Value(post, "DeleteID"));
                    if (!Can(role, module, "delete") || module == "contact" && id == myId)
                    {
                        return Fail("You do not have permission to delete this " + label);
                    }
                    JsonObject record = Find(module, id);
                    if (record == null || !InScope(module, record, mine))
                    {
                        return Fail(label + " not found");
                    }
                    Records[module].Remove(record);
                    foreach (var child in Entities.Where(e => e.Value["parent"] != null))
                    {
                        Records[child.Key].RemoveAll(r => Str(r[Str(child.Value["parent"])]?["Id"]) == id);
                    }
                    return Ok(label + " deleted successfully.");
                }
        }
        return Fail("Unknown DisplayType " + type);
    }

    static JsonObject List(JsonObject request, string module, List<string> fields, HashSet<string> mine)
    {
        var rows = Visible(module, mine).ToList();
        string search = Str(request["search"]?["search_key"]), searchField = Str(request["search"]?["search_field"]) ?? Str(Entities[module]["primary"]);
        if (!string.IsNullOrEmpty(search))
        {
            rows = rows.Where(r => Text(module, r, searchField).Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        }
        string other = Str(request["othersearch"]?["othersearch_key"]), otherField = Str(request["othersearch"]?["othersearch_field"]);
        if (!string.IsNullOrEmpty(other) && otherField != null)
        {
            rows = rows.Where(r => string.Equals(Str(r[otherField]?["Id"] ?? r[otherField]), other, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        string order = Str(request["order_type"]?["Orderfield"]);
        if (string.IsNullOrEmpty(order) || Type(module, order) == null)
        {
            order = "createdon";
        }
        var comparer = Comparer<JsonObject>.Create((a, b) => Compare(module, order, a, b));
        rows = (Str(request["order_type"]?["Orderby"]) ?? "desc").ToLowerInvariant() == "desc" ? rows.OrderByDescending(r => r, comparer).ToList() : rows.OrderBy(r => r, comparer).ToList();
        int total = rows.Count;
        if (request["Paging_limit"] is JsonObject paging)
        {
            int size = (int?)paging["Pagesize"] ?? 0, page = (int?)paging["Pagenumber"] ?? 1;
            size = size <= 0 ? 5 : size;
            rows = rows.Skip((Math.Max(page, 1) - 1) * size).Take(size).ToList();
        }
        return Answer(module, rows, fields, total);
    }

    // ResponseData: List<PostData> with Key = entity, Value = JSON of [{id},{primary name}] records or "No data found".
    static JsonObject ListLookup(List<string> entities, HashSet<string> mine)
    {
        var items = new JsonArray();
        foreach (string entity in entities)
        {
            string value = "No data found";
            if (Entities[entity] != null)
            {
                string key = Str(Entities[entity]["key"]), primary = Str(Entities[entity]["primary"]);
                var list = Visible(entity, mine).OrderBy(r => Str(r[primary]) ?? "", StringComparer.OrdinalIgnoreCase).Select(r => (JsonNode)new JsonObject
                {
                    ["LogicalName"] = entity, ["Name"] = null, ["Id"] = Str(r[key]),
                    ["Attributes"] = new JsonArray(Pair(key, Str(r[key])), Pair(primary, Str(r[primary]) ?? "")), ["FormattedValues"] = new JsonArray()
                }).ToArray();
                value = list.Length > 0 ? new JsonArray(list).ToJsonString(Out) : value;
            }
            items.Add(Pair(entity, value));
        }
        JsonObject answer = Ok("success");
        answer["ResponseData"] = items.ToJsonString(Out);
        return answer;
    }

    // A list or detail answer: the records in the SDK Entity shape, TotalRecord, PartyListData and Currency.
    static JsonObject Answer(string module, List<JsonObject> rows, List<string> fields, int total)
    {
        JsonObject answer = rows.Count == 0 ? Fail("No data found") : Ok("success");
        var parties = new JsonArray();
        answer["ResponseData"] = new JsonArray(rows.Select(r => (JsonNode)Sdk(module, r, fields, parties)).ToArray()).ToJsonString(Out);
        answer["TotalRecord"] = total.ToString();
        answer["PartyListData"] = parties;
        JsonObject currency = Records["transactioncurrency"].FirstOrDefault();
        answer["Currency"] = currency == null ? "" : new JsonArray(Sdk("transactioncurrency", currency, new List<string> { "currencysymbol", "isocurrencycode" }, parties)).ToJsonString(Out);
        return answer;
    }

    // The requested fields in order, then the primary key; null and empty values left out.
    static JsonObject Sdk(string module, JsonObject record, List<string> fields, JsonArray parties)
    {
        string key = Str(Entities[module]["key"]), id = Str(record[key]);
        var attributes = new JsonArray();
        var formatted = new JsonArray();
        foreach (string field in fields.Contains(key) ? fields : fields.Append(key))
        {
            JsonNode value = record[field];
            if (value == null || field == "new_password" || value.GetValueKind() == JsonValueKind.String && Str(value) == "")
            {
                continue;
            }
            string text = null;
            switch (field == key ? "Key" : Type(module, field))
            {
                case "Money":
                    text = Symbol() + Num(value).ToString("0.00", Inv);
                    value = new JsonObject { ["Value"] = value.DeepClone() };
                    break;
                case "Picklist":
                case "State":
                case "Status":
                    text = Label(module, field, value);
                    value = new JsonObject { ["Value"] = value.DeepClone() };
                    break;
                case "Boolean":
                    text = (bool)value ? "Yes" : "No";
                    value = value.DeepClone();
                    break;
                case "DateTime":
                    JsonArray spec = Spec(module, field);
                    string format = spec.Count > 2 && Str(spec[2]) == "DateOnly" ? Setting("DateFormat") : Setting("DateFormat") + " " + Setting("TimeFormat");
                    text = DateTime.Parse(Str(value), Inv).ToString(format, Inv);
                    value = value.DeepClone();
                    break;
                case "Lookup":
                case "Owner":
                case "Customer":
                    value = new JsonObject { ["Id"] = Str(value["Id"]), ["LogicalName"] = Str(value["LogicalName"]), ["Name"] = Name(value) };
                    break;
                case "PartyList":
                    foreach (JsonNode party in value.AsArray())
                    {
                        parties.Add(new JsonObject { ["FieldKey"] = field, ["RecordId"] = id, ["PartyId"] = Str(party["Id"]), ["PartyName"] = Name(party) });
                    }
                    value = string.Join("; ", value.AsArray().Select(Name));
                    break;
                default:
                    value = value.DeepClone();
                    break;
            }
            attributes.Add(new JsonObject { ["Key"] = field, ["Value"] = value });
            if (text != null)
            {
                formatted.Add(Pair(field, text));
            }
        }
        return new JsonObject { ["LogicalName"] = module, ["Id"] = id, ["Attributes"] = attributes, ["FormattedValues"] = formatted, ["EntityState"] = null };
    }

    // Writes the posted fields of the entity into the record; null values, unknown fields and link fields are skipped.
    static string Apply(string module, JsonObject record, List<JsonObject> post)
    {
        foreach (JsonObject item in post)
        {
            string field = Str(item["Key"]), value = Str(item["Value"]);
            JsonArray spec = field == null ? null : Spec(module, field);
            if (spec == null || value == null || field == Str(Entities[module]["link"]) || field == "new_password" && value == "")
            {
                continue;
            }
            if (value.Trim() == "")
            {
                record.Remove(field);
                continue;
            }
            try
            {
                record[field] = Parse(Str(spec[0]), value.Trim(), Str(item["Entityname"]), spec);
            }
            catch (Exception)
            {
                return "Invalid value for " + (Str(item["DisplayName"]) ?? field) + ": " + value;
            }
        }
        if (module == "contact")
        {
            record["fullname"] = (Str(record["firstname"]) + " " + Str(record["lastname"])).Trim();
        }
        return null;
    }

    static JsonNode Parse(string type, string value, string entity, JsonArray spec)
    {
        switch (type)
        {
            case "Integer":
            case "BigInt":
            case "Picklist":
            case "State":
            case "Status":
                return long.Parse(value.Replace(",", ""), Inv);
            case "Decimal":
            case "Double":
            case "Money":
                return decimal.Parse(Regex.Replace(value, "[^0-9.-]", ""), Inv);
            case "Boolean":
                return bool.Parse(value);
            case "DateTime":
                string date = Setting("DateFormat");
                return DateTime.ParseExact(value, new[] { date + " " + Setting("TimeFormat"), date }, Inv, DateTimeStyles.AllowWhiteSpaces).ToString("s");
            case "Lookup":
            case "Owner":
            case "Customer":
            case "PartyList":
                var lookup = new JsonObject { ["Id"] = Guid.Parse(value).ToString(), ["LogicalName"] = string.IsNullOrEmpty(entity) ? Str(spec[2]).Split(',')[0] : entity };
                return type == "PartyList" ? new JsonArray(lookup) : lookup;
        }
        return value;
    }

    static IEnumerable<JsonObject> Visible(string module, HashSet<string> mine)
    {
        return Records[module].Where(r => InScope(module, r, mine));
    }

    static bool InScope(string module, JsonObject record, HashSet<string> mine)
    {
        JsonNode meta = Entities[module];
        string parent = Str(meta["parent"]), link = Str(meta["link"]);
        if (parent != null)
        {
            string entity = Str(record[parent]?["LogicalName"]);
            JsonObject owner = entity == null || Entities[entity] == null ? null : Find(entity, Str(record[parent]["Id"]));
            return owner != null && InScope(entity, owner, mine);
        }
        return link == null || mine.Contains(Str(record[Str(meta["key"])])) || mine.Contains(Str(record[link]?["Id"]) ?? "");
    }

    static JsonObject Find(string entity, string id)
    {
        string key = Str(Entities[entity]["key"]);
        return id == null ? null : Records[entity].FirstOrDefault(r => Str(r[key]) == id);
    }

    static int Compare(string module, string field, JsonObject a, JsonObject b)
    {
        if (Numeric.Contains(Type(module, field)))
        {
            return (a[field] == null ? decimal.MinValue : Num(a[field])).CompareTo(b[field] == null ? decimal.MinValue : Num(b[field]));
        }
        return string.Compare(Text(module, a, field), Text(module, b, field), StringComparison.OrdinalIgnoreCase);
    }

    // What a user sees of a field: names of lookups, labels of option sets, the stored text otherwise.
    static string Text(string module, JsonObject record, string field)
    {
        JsonNode value = record[field];
        switch (value == null ? null : Type(module, field))
        {
            case null:
                return "";
            case "Lookup":
            case "Owner":
            case "Customer":
                return Name(value);
            case "PartyList":
                return string.Join("; ", value.AsArray().Select(Name));
            case "Picklist":
            case "State":
            case "Status":
                return Label(module, field, value);
        }
        return Str(value);
    }

    static string Name(JsonNode lookup)
    {
        string entity = Str(lookup["LogicalName"]);
        JsonObject record = entity == null || Entities[entity] == null ? null : Find(entity, Str(lookup["Id"]));
        return record != null ? Str(record[Str(Entities[entity]["primary"])]) ?? "" : Str(lookup["Name"]) ?? "";
    }

    static string Label(string module, string field, JsonNode value)
    {
        var options = Entities[module]["options"]?[field] as JsonObject;
        return options?.FirstOrDefault(o => Num(o.Value) == Num(value)).Key ?? Str(value);
    }

    static JsonArray Spec(string module, string field)
    {
        return Entities[module]["fields"][field] as JsonArray;
    }

    static string Type(string module, string field)
    {
        return field == Str(Entities[module]["key"]) ? "String" : Str(Spec(module, field)?[0]);
    }

    static string Symbol()
    {
        return Str(Records["transactioncurrency"].FirstOrDefault()?["currencysymbol"]) ?? "";
    }

    static List<JsonObject> PostList(JsonObject request)
    {
        return (request["PostData"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
    }

    static string Value(List<JsonObject> post, string key)
    {
        return Str(post.FirstOrDefault(p => Str(p["Key"]) == key)?["Value"]);
    }

    static string Id(string id)
    {
        return Guid.TryParse(id, out Guid guid) ? guid.ToString() : id;
    }

    static decimal Num(JsonNode value)
    {
        return decimal.Parse(value.ToJsonString(), NumberStyles.Float, Inv);
    }

    static string Str(JsonNode node)
    {
        return node == null ? null : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
    }

    static string Setting(string name)
    {
        return Str(Settings[name]);
    }

    static JsonObject Pair(string key, string value)
    {
        return new JsonObject { ["Key"] = key, ["Value"] = value };
    }

    static JsonObject Call(string code, string message)
    {
        return new JsonObject { ["code"] = code, ["message"] = message };
    }

    static JsonObject Ok(string message)
    {
        return new JsonObject { ["issuccess"] = true, ["CallDetail"] = Call("200", message) };
    }

    static JsonObject Fail(string message)
    {
        return new JsonObject { ["issuccess"] = false, ["CallDetail"] = Call("400", message) };
    }
}
