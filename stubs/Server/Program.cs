// Stand-in for the app's three servers: the identity server (identity/connect/...), the manager API
// (manager/user/getidp) and the app's own API (actioncenter/api/...). State lives in memory, loaded from data.json.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALBEVIA.ActionCenter.Entities;
using TALBEVIA.ActionCenter.Entities.Enums;
using TALBEVIA.ActionCenter.Entities.ServerToClientEntities;

// Loads data.json once, fills in each action item's property name and each utility alert's
// portfolio, and totals every resident's charges. It then serves the identity, manager and app
// endpoints from that in-memory state. All tokens, registrations, decisions and data changes sit
// in shared collections that every handler reads or changes inside one lock. Tokens come from the
// authorize and token endpoints, and the manager and app routes require them. Approving or
// rejecting a prebilling, or closing an alert, removes the item from the list, so later reads no
// longer return it.
var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile),
    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
foreach (var item in data.ActionItems)
{
    var prop = data.Properties.First(p => p.Number.ToString() == (string)item.Details["PropertyId"]);
    item.Details["Property"] = prop.Name;
    if (item.ActionType == ActionItemType.UtilityAlert)
    {
        item.Details["PortfolioId"] = prop.Portfolio.ToString();
        item.Details["Portfolio"] = data.Portfolios.First(p => p.Number == prop.Portfolio).Name;
    }
}
foreach (var resident in data.Residents.Values.SelectMany(r => r))
{
    resident.TotalCharges = resident.Charges.Sum(c => c.ChargeAmount);
}

var tokens = new Dictionary<string, Token>();
var registrations = new Dictionary<string, Registration>();
var decisions = new List<string>();
var gate = new object();

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders().AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Error).SetMinimumLevel(LogLevel.Error);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"listening on http://127.0.0.1:{port}"));

IResult Json(object value, int status = 200) =>
    Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);

User FindUser(string name) =>
    data.Users.FirstOrDefault(u => string.Equals(u.UserNm, name, StringComparison.OrdinalIgnoreCase));

string Issue(string kind, User user, string client, string scope)
{
    var value = Guid.NewGuid().ToString("N");
    tokens[value] = new Token { Kind = kind, User = user, Client = client, Scope = scope, Expires = DateTime.UtcNow.AddHours(kind == "refresh" ? 720 : 1) };
    return value;
}

Token Lookup(string value, string kind) =>
    value != null && tokens.TryGetValue(value, out var t) && t.Kind == kind && t.Expires > DateTime.UtcNow ? t : null;

// Only the client id before the colon in the Basic header is read, and the secret after it is
// never checked. An OAuth 2.0 token endpoint instead authenticates a confidential client with its
// secret.
string BasicClient(HttpRequest req)
{
    var auth = req.Headers.Authorization.ToString();
    if (!auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        return null;
    try
    {
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())).Split(':', 2);
        return pair.Length == 2 && pair[0].Length > 0 ? Uri.UnescapeDataString(pair[0]) : null;
    }
    catch (FormatException)
    {
        return null;
    }
}

Token Bearer(HttpRequest req, string kind)
{
    var auth = req.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? Lookup(auth.Substring(7).Trim(), kind) : null;
}

bool MaskMatches(string mask, int number, string name)
{
    var m = Regex.Match(mask, @"\((\d+)\)\s*$");
    return m.Success ? m.Groups[1].Value == number.ToString() : string.Equals(mask.Trim(), name, StringComparison.OrdinalIgnoreCase);
}

List<PropertyRec> Visible(User user, HttpRequest req)
{
    IEnumerable<int> numbers = user.Properties;
    if (user.Claims.GetValueOrDefault("nwpusertype") == "AD")
    {
        string portfolio = req.Headers["talbevia-portfolio"], property = req.Headers["talbevia-property"], masked = req.Headers["talbevia-user"];
        if (!string.IsNullOrWhiteSpace(portfolio))
        {
            var p = data.Portfolios.FirstOrDefault(x => MaskMatches(portfolio, x.Number, x.Name));
            numbers = data.Properties.Where(x => p != null && x.Portfolio == p.Number).Select(x => x.Number);
        }
        else if (!string.IsNullOrWhiteSpace(property))
            numbers = data.Properties.Where(x => MaskMatches(property, x.Number, x.Name)).Select(x => x.Number);
        else if (!string.IsNullOrWhiteSpace(masked))
            numbers = FindUser(masked.Trim())?.Properties ?? new List<int>();
    }
    return data.Properties.Where(p => numbers.Contains(p.Number)).ToList();
}

List<ActionItem> Items(User user, HttpRequest req)
{
    var numbers = Visible(user, req).Select(p => p.Number.ToString()).ToList();
    return data.ActionItems.Where(i => numbers.Contains((string)i.Details["PropertyId"])).ToList();
}

ActionItem FindItem(User user, HttpRequest req, string instanceId, string propertyId) =>
    Items(user, req).FirstOrDefault(i => i.InstanceId == instanceId && i.ActionType == ActionItemType.Prebilling
        && (string)i.Details["PropertyId"] == propertyId);

async Task<IFormCollection> Form(HttpRequest req) => req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;

async Task<JObject> Body(HttpRequest req)
{
    using var reader = new StreamReader(req.Body);
    var text = await reader.ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
}

// Identity
app.MapPost("/identity/connect/token", async (HttpRequest req) =>
{
    var form = await Form(req);
    var client = BasicClient(req);
    lock (gate)
    {
        if (client == null)
            return Json(new { error = "invalid_client" }, 400);
        switch ((string)form["grant_type"])
        {
            case "client_credentials":
                var scope = (string)form["scope"] ?? "";
                var access = Issue("client", null, client, scope);
                Console.WriteLine($"manager token issued to client {client} (scope {scope})");
                return Json(new { access_token = access, token_type = "Bearer", expires_in = 3600 });
            case "refresh_token":
                var old = Lookup(form["refresh_token"], "refresh");
                if (old == null)
                    return Json(new { error = "invalid_grant" }, 400);
                tokens.Remove(form["refresh_token"]);
                var newAccess = Issue("access", old.User, client, old.Scope);
                var refresh = Issue("refresh", old.User, client, old.Scope);
                Console.WriteLine($"token issued for {old.User.UserNm} (refresh_token)");
                return Json(new { access_token = newAccess, token_type = "Bearer", expires_in = 3600, refresh_token = refresh, scope = old.Scope });
            default:
                return Json(new { error = "unsupported_grant_type" }, 400);
        }
    }
});

app.MapPost("/identity/connect/introspect", async (HttpRequest req) =>
{
    var form = await Form(req);
    lock (gate)
    {
        if (BasicClient(req) == null)
            return Json(new { error = "invalid_client" }, 401);
        var token = Lookup(form["token"], "access");
        if (token == null)
        {
            var client = Lookup(form["token"], "client");
            return client == null ? Json(new { active = false }) : Json(new { active = true, client_id = client.Client, scope = client.Scope });
        }
        var result = JObject.FromObject(token.User.Claims);
        result.AddFirst(new JProperty("active", true));
        return Json(result);
    }
});

app.MapPost("/identity/connect/accesstokenvalidation", async (HttpRequest req) =>
{
    var form = await Form(req);
    lock (gate)
    {
        var token = Lookup(form["token"], "access");
        return token == null ? Json(new { error = "invalid_token" }, 400) : Json(token.User.Claims);
    }
});

// There is no sign-in step here: the user named by login_hint gets a token at once, and
// redirect_uri is not matched against any registered client. An OAuth 2.0 authorization server
// signs the user in first and checks the redirect URI. Only the implicit response_type token is
// accepted here.
app.MapGet("/identity/connect/authorize", (HttpRequest req) =>
{
    var q = req.Query;
    string redirect = q["redirect_uri"], scope = q["scope"], hint = q["login_hint"], state = q["state"];
    if (string.IsNullOrEmpty(redirect))
        return Results.BadRequest("invalid_request: redirect_uri is missing");
    var idp = ((string)q["acr_values"] ?? "").Split(' ').FirstOrDefault(v => v.StartsWith("idp:"))?.Substring(4);
    var provider = string.IsNullOrEmpty(idp) ? "talbevia" : idp;
    var stateStr = string.IsNullOrEmpty(state) ? "" : "&state=" + Uri.EscapeDataString(state);
    lock (gate)
    {
        var user = FindUser(hint);
        string error = null;
        if ((string)q["response_type"] != "token")
            error = "error=unsupported_response_type&error_description=" + Uri.EscapeDataString("Only response_type token is supported");
        else if (user == null)
            error = "error=access_denied&error_description=" + Uri.EscapeDataString($"Unknown user '{hint}'");
        else if (!string.Equals((user.RealmNm is "NWPSC" or "NWPCIS") ? "talbevia" : user.IdentityProvider, provider, StringComparison.OrdinalIgnoreCase))
            error = "error=access_denied&error_description=" + Uri.EscapeDataString($"User '{user.UserNm}' does not sign in with provider '{provider}'");
        if (error != null)
            return Results.Redirect(redirect + "#" + error + stateStr);
        var fragment = $"access_token={Issue("access", user, q["client_id"], scope)}&token_type=Bearer&expires_in=3600&scope={Uri.EscapeDataString(scope ?? "")}";
        if ((scope ?? "").Split(' ').Contains("offline_access"))
            fragment += "&refresh_token=" + Issue("refresh", user, q["client_id"], scope);
        Console.WriteLine($"token issued for {user.UserNm} (authorize, provider {provider})");
        return Results.Redirect(redirect + "#" + fragment + stateStr);
    }
});

// Manager
app.MapGet("/manager/user/getidp", (HttpRequest req, string username) =>
{
    lock (gate)
    {
        var token = Bearer(req, "client");
        if (token == null || !token.Scope.Split(' ').Contains("managerapi"))
            return Results.Unauthorized();
        var user = FindUser(username);
        if (user == null)
            return Json(new { IsError = true, ErrorMessage = $"The user '{username}' was not found." });
        return Json(new { user.UserNm, user.UserId, user.RealmNm, user.IdentityProvider, user.SsoUserName, IsError = false });
    }
});

// The app's API
var api = app.MapGroup("/actioncenter/api");
api.AddEndpointFilter(async (context, next) =>
{
    lock (gate)
    {
        var token = Bearer(context.HttpContext.Request, "access");
        if (token == null)
            return Results.Unauthorized();
        context.HttpContext.Items["user"] = token.User;
    }
    return await next(context);
});
User Caller(HttpRequest req) => (User)req.HttpContext.Items["user"];

api.MapGet("/actionitems", (HttpRequest req) =>
{
    lock (gate)
    {
        Console.WriteLine($"action items sent to {Caller(req).UserNm}");
        return Json(new ActionResponse { ActionItemsList = Items(Caller(req), req) });
    }
});

api.MapGet("/properties", (HttpRequest req) =>
{
    lock (gate)
        return Json(Visible(Caller(req), req).Select(p => p.Contacts));
});

api.MapGet("/properties/all", () => Json(data.Properties.Select(p => new NamedEntity { Number = p.Number, Name = p.Name })));

api.MapGet("/portfolios/all", () => Json(data.Portfolios));

api.MapGet("/utilityalerts/reasons", () => Json(data.Reasons));

api.MapPost("/registrations", async (HttpRequest req) =>
{
    var body = await Body(req);
    lock (gate)
    {
        var reg = new Registration { User = Caller(req).UserNm, Platform = (string)body["Platform"], DeviceId = (string)body["DeviceId"] };
        registrations[(string)body["RegistrationId"] ?? ""] = reg;
        Console.WriteLine($"registration posted for {reg.User}: id={body["RegistrationId"]} platform={reg.Platform} device={reg.DeviceId}");
        return Results.Ok();
    }
});

api.MapPut("/registrations", async (HttpRequest req) =>
{
    var body = await Body(req);
    lock (gate)
    {
        registrations.Remove((string)body["OldRegistrationId"] ?? "");
        var reg = new Registration { User = Caller(req).UserNm, Platform = (string)body["Platform"], DeviceId = (string)body["DeviceId"] };
        registrations[(string)body["RegistrationId"] ?? ""] = reg;
        Console.WriteLine($"registration updated for {reg.User}: old={body["OldRegistrationId"]} id={body["RegistrationId"]} platform={reg.Platform} device={reg.DeviceId}");
        return Results.Ok();
    }
});

async Task<IResult> Decide(HttpRequest req, string instanceId, string decision)
{
    var body = await Body(req);
    lock (gate)
    {
        var user = Caller(req);
        var item = FindItem(user, req, instanceId, (string)body["PropertyId"]);
        if (item == null)
            return Results.NotFound();
        data.ActionItems.Remove(item);
        var line = decision == "approve"
            ? $"approved {instanceId} (property {body["PropertyId"]}) by {user.UserNm}"
            : $"rejected {instanceId} (property {body["PropertyId"]}) by {user.UserNm}: reason=\"{body["Reason"]}\" notes=\"{body["Notes"]}\"";
        decisions.Add(line);
        Console.WriteLine(line);
        return Results.Ok();
    }
}

api.MapPost("/prebillings/{instanceId}/approve", (HttpRequest req, string instanceId) => Decide(req, instanceId, "approve"));
api.MapPost("/prebillings/{instanceId}/reject", (HttpRequest req, string instanceId) => Decide(req, instanceId, "reject"));

api.MapGet("/prebillings/{instanceId}/allocations", (HttpRequest req, string instanceId, string propertyId) =>
{
    lock (gate)
        return FindItem(Caller(req), req, instanceId, propertyId) == null
            ? Results.NotFound()
            : Json(data.Allocations.GetValueOrDefault(instanceId) ?? new List<UtilityAllocation>());
});

api.MapGet("/prebillings/{instanceId}/chart", (HttpRequest req, string instanceId, string propertyId) =>
{
    lock (gate)
    {
        var item = FindItem(Caller(req), req, instanceId, propertyId);
        if (item == null)
            return Results.NotFound();
        var totals = (data.Residents.GetValueOrDefault(instanceId) ?? new List<ResidentPrebillDetail>()).Select(r => r.TotalCharges).ToList();
        var ranges = new List<KeyValuePair<string, int>>();
        for (var low = 0; low < 60; low += 10)
        {
            ranges.Add(new KeyValuePair<string, int>($"Count_{low}_{low + 10}", totals.Count(t => t >= low + 0.01m && t <= low + 10)));
        }
        ranges.Add(new KeyValuePair<string, int>("Count_GT60", totals.Count(t => t > 60)));
        ranges.Add(new KeyValuePair<string, int>("BillableCount", totals.Count));
        return Json(new PrebillingChart { SupplierId = propertyId, PerEndDt = (string)item.Details["PerEndDt"], Chart = new List<List<KeyValuePair<string, int>>> { ranges } });
    }
});

api.MapGet("/prebillings/{instanceId}/residents", (HttpRequest req, string instanceId, string propertyId, string lowerBound, string upperBound) =>
{
    if (!decimal.TryParse(lowerBound, NumberStyles.Float, CultureInfo.InvariantCulture, out var low)
        || !decimal.TryParse(upperBound, NumberStyles.Float, CultureInfo.InvariantCulture, out var high))
        return Results.BadRequest("lowerBound and upperBound must be numbers");
    lock (gate)
        return FindItem(Caller(req), req, instanceId, propertyId) == null
            ? Results.NotFound()
            : Json((data.Residents.GetValueOrDefault(instanceId) ?? new List<ResidentPrebillDetail>()).Where(r => r.TotalCharges >= low && r.TotalCharges <= high));
});

api.MapGet("/prebillings/previewurl", (HttpRequest req, int propertyId, string perEndDt) =>
{
    lock (gate)
        return Visible(Caller(req), req).Any(p => p.Number == propertyId)
            ? Json($"https://reports.talbevia.example/BillingPreview.aspx?PropertyId={propertyId}&PerEndDt={Uri.EscapeDataString(perEndDt)}")
            : Results.NotFound();
});

api.MapGet("/utilityalerts/pdfurl", (string url) =>
    Uri.TryCreate(url, UriKind.Absolute, out var source)
        ? Json($"https://documents.talbevia.example/bills/pdf?source={Uri.EscapeDataString(source.AbsoluteUri)}")
        : Results.BadRequest("url must be an absolute URL"));

api.MapGet("/utilityalerts/notes", (string taskId) =>
{
    lock (gate)
        return Json(data.Notes.GetValueOrDefault(taskId) ?? "");
});

api.MapPost("/utilityalerts/{dailyId}", async (HttpRequest req, string dailyId) =>
{
    var body = await Body(req);
    lock (gate)
    {
        var user = Caller(req);
        string taskId = (string)body["TaskId"], reasonId = (string)body["ReasonId"], notes = (string)body["Notes"];
        var closed = (bool?)body["IsClosed"] ?? false;
        var item = Items(user, req).FirstOrDefault(i => i.ActionType == ActionItemType.UtilityAlert
            && (string)i.Details["UtilityAlertDailyId"] == dailyId && (string)i.Details["TaskId"] == taskId);
        if (item == null)
            return Results.NotFound();
        if (closed && !data.Reasons.Any(r => r.ReasonId == reasonId))
            return Results.BadRequest("closing needs a known ReasonId");
        if (!string.IsNullOrWhiteSpace(notes))
        {
            var saved = data.Notes.GetValueOrDefault(taskId);
            data.Notes[taskId] = (string.IsNullOrEmpty(saved) ? "" : saved + "\n") + $"{DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)} {user.UserNm}: {notes}";
        }
        if (closed)
        {
            data.ActionItems.Remove(item);
            Console.WriteLine($"alert closed {dailyId} task {taskId} by {user.UserNm}: reasonId={reasonId} notes=\"{notes}\"");
        }
        else
            Console.WriteLine($"alert saved {dailyId} task {taskId} by {user.UserNm}: notes=\"{notes}\"");
        return Results.Ok();
    }
});

app.Run();

class Data
{
    public List<User> Users { get; set; }
    public List<NamedEntity> Portfolios { get; set; }
    public List<PropertyRec> Properties { get; set; }
    public List<UtilityAlertResponseReason> Reasons { get; set; }
    public List<ActionItem> ActionItems { get; set; }
    public Dictionary<string, List<UtilityAllocation>> Allocations { get; set; }
    public Dictionary<string, List<ResidentPrebillDetail>> Residents { get; set; }
    public Dictionary<string, string> Notes { get; set; }
}

class User
{
    public string UserNm { get; set; }
    public int UserId { get; set; }
    public string RealmNm { get; set; }
    public string IdentityProvider { get; set; }
    public string SsoUserName { get; set; }
    public Dictionary<string, string> Claims { get; set; }
    public List<int> Properties { get; set; }
}

class PropertyRec
{
    public int Number { get; set; }
    public string Name { get; set; }
    public int Portfolio { get; set; }
    public PropertyDetail Contacts { get; set; }
}

class Token
{
    public string Kind { get; set; }
    public User User { get; set; }
    public string Client { get; set; }
    public string Scope { get; set; }
    public DateTime Expires { get; set; }
}

class Registration
{
    public string User { get; set; }
    public string Platform { get; set; }
    public string DeviceId { get; set; }
}
