// Stand-in for the dictionary's licence, sync and version API, in plain http on localhost.
// It stands in for a licence server: /api/v1/license/verify always refuses, so no key is made or
// accepted and the desktop app stays at its activation window against it.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

// Own copy of SigningKey in src/appsettings.json
const string SigningKey = "glossa-local-signing-key-2026";

var builder = WebApplication.CreateBuilder(args);
// ApiBaseUrl in src/appsettings.json
builder.WebHost.UseUrls("http://localhost:5077");
var app = builder.Build();

JsonNode ReadData(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name)))!;
var terms = ReadData("terms.json").AsArray();

// Every request carries HMAC-SHA256("METHOD\npath?query\ntimestamp\nbody") in X-Signature
app.Use(async (context, next) =>
{
    var request = context.Request;
    request.EnableBuffering();
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    request.Body.Position = 0;

    var payload = $"{request.Method}\n{request.Path}{request.QueryString}\n{request.Headers["X-Timestamp"]}\n{body}";
    var expected = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(SigningKey), Encoding.UTF8.GetBytes(payload)));
    if (expected != request.Headers["X-Signature"].ToString())
    {
        context.Response.StatusCode = 401;
        await context.Response.WriteAsJsonAsync(new { success = false, message = "İstek imzası doğrulanamadı." });
        return;
    }
    await next();
});

app.MapPost("/api/v1/license/verify", () =>
    Results.Json(new { success = false, message = "Lisans anahtarı geçersiz veya bu cihazda etkinleştirilemez." }));

app.MapGet("/api/v1/sync/terms", (HttpRequest request, string? lastSyncDate, int limit, int offset) =>
{
    if (!request.Headers.Authorization.ToString().StartsWith("Bearer "))
        return Results.Json(new { success = false, message = "Yetkisiz istek." }, statusCode: 401);

    // updatedAt is ISO 8601 text with Z, so ordinal order is time order
    var changed = terms
        .Where(t => string.IsNullOrEmpty(lastSyncDate) || string.CompareOrdinal((string)t!["updatedAt"]!, lastSyncDate) > 0)
        .OrderBy(t => (string)t!["updatedAt"]!, StringComparer.Ordinal)
        .ThenBy(t => (string)t!["id"]!, StringComparer.Ordinal)
        .ToList();
    var page = changed.Skip(offset).Take(limit).ToList();
    return Results.Json(new { data = new { terms = page, totalCount = changed.Count, hasMore = offset + limit < changed.Count } });
});

app.MapGet("/api/v1/app/version", () => Results.Json(new { data = ReadData("version.json") }));

app.Run();
