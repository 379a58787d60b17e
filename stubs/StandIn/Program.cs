// Stand-in for the Citrix gateway and StoreFront store, and for the vendor's update API, neither of which
// can be had here. It answers each step the launcher takes from data.json (read again on every request):
// users with their passwords, domains and apps, and the launcher's versions. It refuses a wrong password,
// a missing gateway cookie and an unknown token, and serves a blank placeholder icon.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 5443,
    listen => listen.UseHttps(X509Certificate2.CreateFromPemFile("certs/server.crt", "certs/server.key"))));
var app = builder.Build();

var gatewaySessions = new ConcurrentDictionary<string, string>();
var primaryTokens = new ConcurrentDictionary<string, string>();
var sessionTokens = new ConcurrentDictionary<string, string>();
const string Realm = "Store";

Data Load() => JsonSerializer.Deserialize<Data>(File.ReadAllText("data.json"), JsonSerializerOptions.Web)!;
string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";
IResult Xml(XElement x) => Results.Content(x.ToString(), "application/xml");
XElement Endpoints(string id, string url) => new("endpoints", new XElement("endpoint", new XElement("id", id), new XElement("url", url)));

// The user the gateway's cookie belongs to, or null.
string? GatewayUser(HttpContext c) =>
    c.Request.Cookies.TryGetValue("NSC_AAAC", out var id) && gatewaySessions.TryGetValue(id, out var user) ? user : null;

// The user a "CitrixAuth <token>" header names in one of the token tables, or null.
string? TokenUser(HttpContext c, ConcurrentDictionary<string, string> tokens)
{
    var header = c.Request.Headers.Authorization.ToString();
    return header.StartsWith("CitrixAuth ") && tokens.TryGetValue(header["CitrixAuth ".Length..], out var user) ? user : null;
}

// The app of the signed-in user's session with that id, or null.
AppData? SessionApp(HttpContext c, string id)
{
    var user = TokenUser(c, sessionTokens);
    return Load().Users.FirstOrDefault(u => u.User == user)?.Apps.FirstOrDefault(a => a.Id == id);
}

// Every store path goes through the gateway, which refuses a request without its cookie.
app.Use(async (c, next) =>
{
    if (c.Request.Path.StartsWithSegments("/Citrix") && GatewayUser(c) == null)
    {
        c.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapPost("/cgi/login", async (HttpContext c) =>
{
    var form = await c.Request.ReadFormAsync();
    var user = Load().Users.FirstOrDefault(u => u.User == form["login"] && u.Password == form["passwd"]
        && string.Equals(u.Domain, form["domain"], StringComparison.OrdinalIgnoreCase));
    if (user == null)
    {
        return Results.Unauthorized();
    }
    var session = Guid.NewGuid().ToString("N");
    gatewaySessions[session] = user.User;
    c.Response.Cookies.Append("NSC_AAAC", session);
    return Results.Ok();
});

app.MapGet("/Citrix/Roaming/Accounts", (HttpContext c) => Xml(new XElement("accounts", new XElement("account",
    new XElement("name", Realm), new XElement("discoveryUrl", $"{Base(c)}/Citrix/Store/discovery")))));

app.MapGet("/Citrix/Store/discovery", (HttpContext c) => Xml(new XElement("discovery",
    new XElement("endpoints", $"{Base(c)}/Citrix/Store/endpoints"),
    new XElement("authEndpoints", $"{Base(c)}/Citrix/Authentication/endpoints"))));

app.MapGet("/Citrix/Authentication/endpoints", (HttpContext c) => Xml(Endpoints("CitrixAuthService", $"{Base(c)}/Citrix/Authentication/Service")));

app.MapGet("/Citrix/Store/endpoints", (HttpContext c) => Xml(Endpoints("ListResources", $"{Base(c)}/Citrix/Store/resources")));

app.MapGet("/Citrix/Authentication/Service", (HttpContext c) => Xml(new XElement("protocols", new XElement("protocol",
    new XElement("id", "CitrixAGBasic"), new XElement("url", $"{Base(c)}/Citrix/Authentication/CitrixAGBasic")))));

// The gateway's session vouches for its user: a primary token.
app.MapPost("/Citrix/Authentication/CitrixAGBasic", (HttpContext c) =>
{
    var token = Guid.NewGuid().ToString("N");
    primaryTokens[token] = GatewayUser(c)!;
    return Xml(new XElement("authResult", new XElement("token", token)));
});

// A primary token and the realm give a session token.
app.MapPost("/Citrix/Authentication/Service", async (HttpContext c) =>
{
    var user = TokenUser(c, primaryTokens);
    if (user == null || (await c.Request.ReadFormAsync())["realm"] != Realm)
    {
        return Results.Unauthorized();
    }
    var token = Guid.NewGuid().ToString("N");
    sessionTokens[token] = user;
    return Xml(new XElement("token", token));
});

app.MapPost("/Citrix/Store/resources", (HttpContext c) =>
{
    var user = TokenUser(c, sessionTokens);
    if (user == null)
    {
        c.Response.Headers.WWWAuthenticate = $"CitrixAuth realm=\"{Realm}\"";
        return Results.Unauthorized();
    }
    var resource = Load().Users.First(u => u.User == user).Apps.Select(a => new
    {
        id = a.Id,
        title = a.Title,
        summary = a.Summary,
        enabled = true,
        showOnDesktop = a.ShowOnDesktop,
        showOnStartMenu = a.ShowOnStartMenu,
        launchICA = new { url = $"{Base(c)}/Citrix/Store/ica/{Uri.EscapeDataString(a.Id)}" },
        image = new { url = $"{Base(c)}/Citrix/Store/icon/{Uri.EscapeDataString(a.Id)}" }
    });
    return Results.Json(new { resources = new { resource } });
});

app.MapGet("/Citrix/Store/icon/{id}", (HttpContext c, string id) =>
    SessionApp(c, id) == null ? Results.Unauthorized() : Results.File(Path.GetFullPath("blank.png"), "image/png"));

app.MapGet("/Citrix/Store/ica/{id}", (HttpContext c, string id) =>
{
    var a = SessionApp(c, id);
    return a == null ? Results.Unauthorized() : Results.Text(string.Join("\r\n",
        "[Encoding]", "InputEncoding=UTF8", "[WFClient]", "Version=2", "[ApplicationServers]", $"{a.Title}=",
        $"[{a.Title}]", $"InitialProgram=#{a.Title}", $"Title={a.Title}", $"Address={c.Request.Host.Host}", ""), "application/x-ica");
});

// The update API: a request names its type and carries its arguments' JSON as base64.
app.MapPost("/ac", async (HttpContext c) =>
{
    var request = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync())!;
    var body = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)request["Body"]!)))!;
    var product = Load().Product;
    if (!Guid.TryParse((string?)body["ProductID"], out var productId) || productId != product.Id
        || !product.Versions.TryGetValue((string?)body["CurrentVersion"] ?? "", out var properties))
    {
        return Results.Json(new { Failed = true, Message = "Unable to locate current version." });
    }
    if ((string?)request["RequestType"] == "UpdateCheck")
    {
        return Results.Json(new { Failed = false, ReturnObject = new { Version = product.Newest,
            VersionURL = $"{Base(c)}/files/{Path.GetFileName(product.Installer)}",
            product.EnforcedInstallDate, product.EnforcedInstallWarningDays } });
    }
    return properties.TryGetValue((string?)body["PropertyName"] ?? "", out var value)
        ? Results.Json(new { Failed = false, ReturnObject = new { Value = value } })
        : Results.Json(new { Failed = true, Message = "Unable to locate version property." });
});

app.MapGet("/files/{name}", (string name) =>
{
    var installer = Load().Product.Installer;
    return name == Path.GetFileName(installer) ? Results.File(Path.GetFullPath(installer), "application/octet-stream", name) : Results.NotFound();
});

app.Run();

record AppData(string Id, string Title, string Summary, bool ShowOnDesktop, bool ShowOnStartMenu);
record UserData(string User, string Password, string Domain, List<AppData> Apps);
record ProductData(Guid Id, string Newest, string Installer, DateTime? EnforcedInstallDate, int? EnforcedInstallWarningDays,
    Dictionary<string, Dictionary<string, string>> Versions);
record Data(List<UserData> Users, ProductData Product);
