/*
 * Migrates a small mailbox into a local HTTPS Graph server and reads the result back through the
 * same HTTP API. The constructor starts the server and points the GRAPH_BASE_URL and
 * GRAPH_AUTHORITY_HOST environment variables at it, so GraphOfficeHelper talks to it. Each test
 * writes the mailbox and arms a failure through the server's control endpoints. It then runs
 * MigrateAsync with an IncrementalHelper whose state lives in a temp folder. xUnit makes a new
 * instance per test, so each test has its own server and state folder.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using JalviTix.Helpers;
using Microsoft.AspNetCore.Builder;

namespace OstMigrator.Tests;

public class MigrationTests : IDisposable
{
    private const string User = "user@contoso.test";
    private readonly WebApplication _server;
    private readonly HttpClient _client = new();
    private readonly string _url;
    private readonly string _stateFolder = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Random bytes make the base64 round-trip comparison meaningful, and this is the attachment
    /// the upload-session failures hit.
    /// </summary>
    private readonly byte[] _large = RandomNumberGenerator.GetBytes(4 * 1024 * 1024);

    public MigrationTests()
    {
        // The test command makes the certificate and points SSL_CERT_FILE at a bundle beside it.
        var certificates = Path.GetDirectoryName(Environment.GetEnvironmentVariable("SSL_CERT_FILE"))!;
        // Port 0 lets the system pick a free port, and the bound address is read back from Urls.
        _server = GraphServer.Start("https://127.0.0.1:0", Path.Combine(certificates, "cert.pem"), Path.Combine(certificates, "key.pem"));
        _url = _server.Urls.First();
        Environment.SetEnvironmentVariable("GRAPH_BASE_URL", _url + "/v1.0");
        Environment.SetEnvironmentVariable("GRAPH_AUTHORITY_HOST", _url);
    }

    public void Dispose() => _server.StopAsync().Wait();

    /// <summary>
    /// The mailbox is JSON saved with a .pst extension. Inbox holds one message plus a Projects
    /// subfolder with one more, giving two messages in total.
    /// </summary>
    private string WriteMailbox()
    {
        var path = Path.Combine(_stateFolder, "mailbox.pst");
        // Flags 1 comes back as isRead true and Importance 2 as high. Recipient type 1 lands in To
        // and type 2 in Cc. The folded header "one\r\n two: three" comes back unfolded as "one
        // two: three".
        var message = new
        {
            Subject = "Report", Body = "Plain", BodyHtml = "", TransportMessageHeaders = "X-Note: one\r\n two: three", Flags = 1, Importance = 2,
            Recipients = new[] { new { EmailAddress = "ann@contoso.test", RecipientType = 1 }, new { EmailAddress = "bob@contoso.test", RecipientType = 2 } },
            Attachments = new[] { new { DisplayName = "note.txt", BinaryData = "hello"u8.ToArray() }, new { DisplayName = "large.bin", BinaryData = _large } }
        };
        var projects = new { DisplayName = "Projects", ContainerClass = "IPF.Note", Messages = new[] { new { Subject = "Kickoff" } } };
        File.WriteAllText(path, JsonSerializer.Serialize(new { Folders = new[] { new { DisplayName = "Inbox", ContainerClass = "IPF.Note", Messages = new[] { message }, Folders = new[] { projects } } } }));
        return path;
    }

    /// <summary>
    /// Each call fetches a client-credentials token and sets it as the shared client's bearer
    /// header. It then returns the "value" array of a GET under the test user.
    /// </summary>
    private async Task<JsonArray> GetAsync(string path)
    {
        var token = await _client.PostAsync($"{_url}/tenant/oauth2/v2.0/token",
            new FormUrlEncodedContent([new("grant_type", "client_credentials"), new("client_id", "test"), new("client_secret", "test")]));
        _client.DefaultRequestHeaders.Authorization = new("Bearer", (string?)(await token.Content.ReadFromJsonAsync<JsonObject>())!["access_token"]);
        return (await _client.GetFromJsonAsync<JsonObject>($"{_url}/v1.0/users/{User}/{path}"))!["value"]!.AsArray();
    }

    [Fact]
    public async Task Migration_mirrors_folders_and_messages_survives_throttling_and_skips_them_next_time()
    {
        var mailbox = WriteMailbox();
        await _client.PostAsync($"{_url}/standin/throttle/1", null);
        using var graph = new GraphOfficeHelper("tenant", "client", "secret");

        var first = await graph.MigrateAsync(mailbox, User, new IncrementalHelper(mailbox, User, _stateFolder), null, CancellationToken.None);

        Assert.Equal((2, 2, 0, 0), (first.TotalMessages, first.MigratedMessages, first.FailedMessages, first.FailedAttachments));
        // A single child under msgfolderroot and a single child under Inbox show that the source
        // tree is mirrored, not flattened.
        var inbox = Assert.Single(await GetAsync("mailFolders/msgfolderroot/childFolders"))!;
        var projects = Assert.Single(await GetAsync($"mailFolders/{inbox["id"]}/childFolders"))!;
        Assert.Equal("Inbox/Projects", $"{inbox["displayName"]}/{projects["displayName"]}");
        Assert.Equal("Kickoff", (string?)Assert.Single(await GetAsync($"mailFolders/{projects["id"]}/messages"))!["subject"]);
        var message = Assert.Single(await GetAsync($"mailFolders/{inbox["id"]}/messages"))!;
        Assert.Equal("Report high true ann@contoso.test bob@contoso.test Plain one two: three",
            $"{message["subject"]} {message["importance"]} {message["isRead"]} {message["toRecipients"]![0]!["emailAddress"]!["address"]} {message["ccRecipients"]![0]!["emailAddress"]!["address"]} {message["body"]!["content"]} {message["internetMessageHeaders"]![0]!["value"]}");
        Assert.Equal(
            ["note.txt " + Convert.ToBase64String("hello"u8.ToArray()), "large.bin " + Convert.ToBase64String(_large)],
            (await GetAsync($"messages/{message["id"]}/attachments")).Select(a => $"{a!["name"]} {a["contentBytes"]}"));

        // A new IncrementalHelper on the same state folder reads what the first run saved. Both
        // messages are therefore skipped, and Inbox still holds one copy.
        var second = await graph.MigrateAsync(mailbox, User, new IncrementalHelper(mailbox, User, _stateFolder), null, CancellationToken.None);
        Assert.Equal((2, 0), (second.SkippedMessages, second.MigratedMessages));
        Assert.Single(await GetAsync($"mailFolders/{inbox["id"]}/messages"));
    }

    [Fact]
    public async Task A_large_attachment_whose_upload_fails_is_recorded_and_uploaded_by_the_retry()
    {
        var mailbox = WriteMailbox();
        await _client.PostAsync($"{_url}/standin/fail-upload-sessions/6", null);
        using var graph = new GraphOfficeHelper("tenant", "client", "secret");
        var tracker = new IncrementalHelper(mailbox, User, _stateFolder);

        var history = await graph.MigrateAsync(mailbox, User, tracker, null, CancellationToken.None);
        Assert.Equal((2, 1), (history.MigratedMessages, history.FailedAttachments));
        // Only one attachment is recorded as failed, under number "1".
        Assert.Equal("1", Assert.Single(tracker.GetFailedAttachments()).AttachmentNumber);

        // RetryFailedAsync updates the same history object in place. The fresh IncrementalHelper
        // below proves the failure record was cleared on disk, not just in memory.
        await graph.RetryFailedAsync(mailbox, User, history, tracker, CancellationToken.None);
        Assert.Equal(0, history.FailedAttachments);
        Assert.Empty(new IncrementalHelper(mailbox, User, _stateFolder).GetFailedAttachments());
        var inbox = Assert.Single(await GetAsync("mailFolders/msgfolderroot/childFolders"))!;
        var message = Assert.Single(await GetAsync($"mailFolders/{inbox["id"]}/messages"))!;
        Assert.Contains(Convert.ToBase64String(_large), (await GetAsync($"messages/{message["id"]}/attachments")).Select(a => (string?)a!["contentBytes"]));
    }
}
