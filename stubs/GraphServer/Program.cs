// Stand-in for Microsoft Graph (the mail routes that this project calls) and for the Entra ID
// token endpoint (sign-in): in-memory mailboxes over HTTPS on 127.0.0.1. Not the real service.
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;

GraphServer.Start(args[0], args[1], args[2]).WaitForShutdown();

public static class GraphServer
{
    private record Item(string User, string Parent, JsonObject Json);

    private record Upload(string User, string MessageId, JsonObject Attachment, MemoryStream Data);

    public static WebApplication Start(string url, string certFile, string keyFile)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url).ConfigureKestrel(k =>
            k.ConfigureHttpsDefaults(h => h.ServerCertificate = X509Certificate2.CreateFromPemFile(certFile, keyFile)));
        var app = builder.Build();

        var tokens = new HashSet<string>();
        List<Item> folders = [], messages = [], attachments = [];
        var uploads = new Dictionary<string, Upload>();
        int failSessions = 0, throttle = 0;
        var gate = new SemaphoreSlim(1, 1);

        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try
            {
                if (!context.Request.Path.StartsWithSegments("/v1.0"))
                    await next();
                else if (throttle > 0)
                {
                    throttle--;
                    context.Response.StatusCode = 429;
                    context.Response.Headers.RetryAfter = "1";
                }
                else if (!tokens.Contains(context.Request.Headers.Authorization.ToString().Replace("Bearer ", "")))
                    context.Response.StatusCode = 401;
                else
                    await next();
            }
            finally
            {
                gate.Release();
            }
        });

        app.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            // Accepts any non-empty client id and secret and ignores the tenant, unlike Entra ID,
            // which checks them against the app registration.
            if (form["grant_type"] != "client_credentials" || string.IsNullOrEmpty(form["client_id"]) || string.IsNullOrEmpty(form["client_secret"]))
                return Results.BadRequest(new { error = "invalid_client" });
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return Results.Json(new { token_type = "Bearer", expires_in = 3600, access_token = token });
        });

        JsonObject Add(List<Item> items, string user, string parent, JsonObject json)
        {
            json["id"] = Guid.NewGuid().ToString("N");
            items.Add(new Item(user.ToLowerInvariant(), parent, json));
            return json;
        }

        IResult List(List<Item> items, string user, string parent, string? name = null) => Results.Json(new
        {
            value = items.Where(i => i.User == user.ToLowerInvariant() && i.Parent == parent && (name == null || (string?)i.Json["displayName"] == name)).Select(i => i.Json)
        });

        JsonObject AddAttachment(string user, string messageId, JsonObject json, byte[] bytes)
        {
            json["@odata.type"] = "#microsoft.graph.fileAttachment";
            json["size"] = bytes.Length;
            json["contentBytes"] = Convert.ToBase64String(bytes);
            return Add(attachments, user, messageId, json);
        }

        var users = app.MapGroup("/v1.0/users/{user}");
        // Folder ids are opaque keys here, so Graph's well-known names such as inbox are not
        // resolved. Only a filter of the form displayName eq '…' is understood.
        users.MapGet("/mailFolders/{id}/childFolders", (string user, string id, [FromQuery(Name = "$filter")] string? filter) =>
            List(folders, user, id, filter == null ? null : Regex.Match(filter, "displayName eq '(.*)'").Groups[1].Value.Replace("''", "'")));
        users.MapPost("/mailFolders/{id}/childFolders", async (string user, string id, HttpRequest request) =>
        {
            var folder = (await request.ReadFromJsonAsync<JsonObject>())!;
            folder["parentFolderId"] = id;
            return Results.Json(Add(folders, user, id, folder), statusCode: 201);
        });
        // List routes return every item in one response, without the @odata.nextLink paging that
        // Graph uses.
        users.MapGet("/mailFolders/{id}/messages", (string user, string id) => List(messages, user, id));
        users.MapPost("/mailFolders/{id}/messages", async (string user, string id, HttpRequest request) =>
        {
            var message = (await request.ReadFromJsonAsync<JsonObject>())!;
            message["parentFolderId"] = id;
            return Results.Json(Add(messages, user, id, message), statusCode: 201);
        });
        users.MapGet("/messages/{id}/attachments", (string user, string id) => List(attachments, user, id));
        users.MapPost("/messages/{id}/attachments", async (string user, string id, HttpRequest request) =>
        {
            var attachment = (await request.ReadFromJsonAsync<JsonObject>())!;
            var bytes = Convert.FromBase64String((string?)attachment["contentBytes"] ?? "");
            return Results.Json(AddAttachment(user, id, attachment, bytes), statusCode: 201);
        });
        users.MapPost("/messages/{id}/attachments/createUploadSession", async (string user, string id, HttpRequest request) =>
        {
            if (failSessions > 0)
            {
                failSessions--;
                return Results.StatusCode(500);
            }
            var item = (await request.ReadFromJsonAsync<JsonObject>())!["AttachmentItem"]!.AsObject();
            var session = Guid.NewGuid().ToString("N");
            uploads[session] = new Upload(user, id, new JsonObject { ["name"] = (string?)item["name"], ["contentType"] = (string?)item["contentType"] }, new MemoryStream());
            return Results.Json(new
            {
                uploadUrl = $"{request.Scheme}://{request.Host}/standin/upload/{session}",
                expirationDateTime = DateTimeOffset.UtcNow.AddHours(1),
                nextExpectedRanges = new[] { "0-" }
            });
        });

        // The upload URL that createUploadSession hands out: each PUT appends the next range.
        app.MapPut("/standin/upload/{session}", async (string session, HttpRequest request) =>
        {
            if (!uploads.TryGetValue(session, out var upload))
                return Results.NotFound();
            var range = ContentRangeHeaderValue.Parse(request.Headers.ContentRange.ToString());
            if (range.From != upload.Data.Length)
                return Results.StatusCode(416);
            await request.Body.CopyToAsync(upload.Data);
            if (upload.Data.Length < range.Length)
                return Results.Json(new { nextExpectedRanges = new[] { $"{upload.Data.Length}-" } });
            uploads.Remove(session);
            var attachment = AddAttachment(upload.User, upload.MessageId, upload.Attachment, upload.Data.ToArray());
            return Results.Created($"{request.Scheme}://{request.Host}/v1.0/users/{upload.User}/messages/{upload.MessageId}/attachments/{attachment["id"]}", null);
        });

        // Let a run reach the failure paths: the next count upload sessions fail, or /v1.0 calls are throttled.
        app.MapPost("/standin/fail-upload-sessions/{count:int}", (int count) => failSessions = count);
        app.MapPost("/standin/throttle/{count:int}", (int count) => throttle = count);

        app.Start();
        return app;
    }
}
