/*
 * Copies the mail in a PersonalStorage file into a mailbox through Microsoft Graph, signed in as
 * an app with a client secret. MigrateAsync mirrors the mail folders, then posts each message the
 * IncrementalHelper has not recorded, adding attachments once the message exists. Graph calls go
 * through ExecuteWithRetryAsync, and outcome counts land in a HistoryInfo record. RetryFailedAsync
 * reopens the file and resends the attachments the tracker still lists as failed.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Messages.Item.Attachments.CreateUploadSession;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using HistoryInfoModel = JalviTix.Models.HistoryInfo;

namespace JalviTix.Helpers;

public partial class GraphOfficeHelper
{
    // Upload sessions take chunks in multiples of 320 KiB.
    private const int LargeUploadChunkBytes = 320 * 1024 * 8;

    /// <summary>
    /// Below this, 3 MiB or 3,145,728 bytes, an attachment is posted inline; a 2 MiB file goes
    /// inline, a 5 MiB one to UploadLargeAttachmentAsync.
    /// </summary>
    private const int SmallAttachmentLimit = 3 * 1024 * 1024;

    private readonly GraphServiceClient _graphClient;
    private readonly Action<string>? _log;

    // GRAPH_AUTHORITY_HOST and GRAPH_BASE_URL point the sign-in and Graph calls at another server.
    public GraphOfficeHelper(string tenant, string clientId, string secret, Action<string>? log = null)
    {
        _log = log;
        var authorityHost = Environment.GetEnvironmentVariable("GRAPH_AUTHORITY_HOST") ?? "https://login.microsoftonline.com";
        // Instance discovery is off, so MSAL takes the authority host as given without looking it
        // up first.
        var app = ConfidentialClientApplicationBuilder.Create(clientId).WithClientSecret(secret)
            .WithAuthority($"{authorityHost}/{tenant}").WithInstanceDiscovery(false).Build();
        var handler = new ResilientRetryHandler(5, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(60)) { InnerHandler = new HttpClientHandler() };
        _graphClient = new GraphServiceClient(new HttpClient(handler), new BaseBearerTokenAuthenticationProvider(new MsalTokenProvider(app)),
            Environment.GetEnvironmentVariable("GRAPH_BASE_URL") ?? "https://graph.microsoft.com/v1.0");
    }

    private sealed class MsalTokenProvider(IConfidentialClientApplication app) : IAccessTokenProvider
    {
        public AllowedHostsValidator AllowedHostsValidator { get; } = new();

        /// <summary>
        /// The URI and context are ignored; MSAL serves a cached app token while it is valid and
        /// asks the authority otherwise.
        /// </summary>
        public async Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default) =>
            (await app.AcquireTokenForClient(["https://graph.microsoft.com/.default"]).ExecuteAsync(cancellationToken).ConfigureAwait(false)).AccessToken;
    }

    private void Log(string message) => _log?.Invoke(message);

    // Mirrors the mail folders under msgfolderroot and posts each message not yet migrated.
    public async Task<HistoryInfoModel> MigrateAsync(string ostPath, string userEmail, IncrementalHelper tracker, IProgress<int>? progress, CancellationToken token)
    {
        var history = new HistoryInfoModel { FilePath = ostPath, Mailbox = userEmail, StartTime = DateTime.Now };
        using var storage = PersonalStorage.FromFile(ostPath);
        // Filled in preorder as (folder, parent) pairs, so a parent's server id is known before
        // any of its children is created.
        var folders = new List<(FolderInfo Folder, FolderInfo Parent)>();
        void Collect(FolderInfo parent)
        {
            // Only IPF.Note folders are kept and only they are searched further, so mail under a
            // non-mail folder is never reached.
            foreach (var folder in parent.GetSubFolders().Where(f => f.ContainerClass?.StartsWith("IPF.Note") == true))
            {
                folders.Add((folder, parent));
                Collect(folder);
            }
        }
        Collect(storage.RootFolder);
        history.TotalMessages = folders.Sum(f => f.Folder.ContentCount);
        // The file's root maps to msgfolderroot, so first-level folders land at the top of the
        // target tree.
        var folderIds = new Dictionary<FolderInfo, string> { [storage.RootFolder] = "msgfolderroot" };
        int done = 0;
        foreach (var (folder, parent) in folders)
        {
            var folderId = folderIds[folder] = await FindOrCreateFolderAsync(userEmail, folderIds[parent], folder.DisplayName, token).ConfigureAwait(false);
            foreach (var info in folder.GetContents())
            {
                // Cancellation leaves the method by exception, so a cancelled run returns no
                // history.
                token.ThrowIfCancellationRequested();
                if (tracker.IsMigrated(info.EntryIdString))
                    history.SkippedMessages++;
                else if (await MigrateMessageAsync(storage.ExtractMessage(info), info.EntryIdString, folder.DisplayName, folderId, userEmail, tracker, history, token).ConfigureAwait(false))
                    history.MigratedMessages++;
                else
                    history.FailedMessages++;
                // Integer percent, multiplied before dividing: the 3rd of 8 messages reports 300 /
                // 8 = 37.
                progress?.Report(++done * 100 / history.TotalMessages);
            }
        }
        history.EndTime = DateTime.Now;
        return history;
    }

    // Uploads again each attachment that the tracker holds as failed; a new failure records it again.
    public async Task<HistoryInfoModel> RetryFailedAsync(string ostPath, string userEmail, HistoryInfoModel history, IncrementalHelper tracker, CancellationToken token)
    {
        using var storage = PersonalStorage.FromFile(ostPath);
        // A copy of the list, so removing and re-adding entries in the loop does not disturb the
        // iteration.
        foreach (var failed in tracker.GetFailedAttachments())
        {
            // Matched by PR_ATTACH_NUM as text; First throws when nothing matches, ending the loop
            // there.
            var attachment = storage.ExtractMessage(failed.EntryId).Attachments
                .First(a => a.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString() == failed.AttachmentNumber);
            tracker.RemoveFailedAttachment(failed);
            await UploadFailedLargeAttachmentAsync(userEmail, failed.MessageId, failed.EntryId, attachment, history, tracker, token).ConfigureAwait(false);
        }
        // Recounted, replacing the earlier count with those still failing.
        history.FailedAttachments = tracker.GetFailedAttachments().Count;
        return history;
    }

    /// <summary>
    /// Finds a child folder by exact display name under parentId, taking the first match, or
    /// creates it; single quotes are doubled for the OData literal, so it's becomes 'it''s'.
    /// </summary>
    private async Task<string> FindOrCreateFolderAsync(string userEmail, string parentId, string name, CancellationToken token)
    {
        var childFolders = _graphClient.Users[userEmail].MailFolders[parentId].ChildFolders;
        var found = await ExecuteWithRetryAsync(() => childFolders.GetAsync(r => r.QueryParameters.Filter = $"displayName eq '{name.Replace("'", "''")}'", token),
            "FindFolder", token, 6).ConfigureAwait(false);
        var folder = found?.Value?.FirstOrDefault() ?? await ExecuteWithRetryAsync(() => childFolders.PostAsync(new MailFolder { DisplayName = name }, cancellationToken: token),
            "CreateFolder", token, 6).ConfigureAwait(false);
        Log($"Folder '{name}': {folder!.Id}");
        return folder.Id!;
    }

    /// <summary>
    /// Returns true once the message exists on the server, even with failed attachments, and false
    /// when building or posting it throws anything but a cancellation, which propagates.
    /// </summary>
    private async Task<bool> MigrateMessageAsync(MapiMessage message, string entryId, string folderName, string folderId, string userEmail, IncrementalHelper tracker, HistoryInfoModel history, CancellationToken token)
    {
        try
        {
            var graphMessage = BuildGraphMessage(message, folderName);
            // Only headers whose names start with x-, in any case, are copied.
            var headers = GetInternetHeaders(message).Where(h => h.Name!.StartsWith("x-", StringComparison.OrdinalIgnoreCase)).ToList();
            if (headers.Count > 0)
                graphMessage.InternetMessageHeaders = headers;
            // With neither an HTML nor a plain body, text from the RTF body, or from an empty
            // string, becomes the content.
            if (string.IsNullOrEmpty(message.BodyHtml) && string.IsNullOrEmpty(message.Body))
                graphMessage.Body!.Content = RtfToPlainText(message.BodyRtf ?? "");
            var created = await ExecuteWithRetryAsync(() => _graphClient.Users[userEmail].MailFolders[folderId].Messages.PostAsync(graphMessage, cancellationToken: token),
                "CreateMessage", token, 6).ConfigureAwait(false);
            var messageId = created!.Id!;
            // Each attachment has its own try block, so one failure stops neither the others nor
            // the message.
            foreach (var attachment in message.Attachments)
            {
                try
                {
                    // Small files are sent whole with their bytes; a false result from the large
                    // upload path counts as a failed attachment.
                    if (attachment.BinaryData.Length < SmallAttachmentLimit)
                        await ExecuteWithRetryAsync(() => _graphClient.Users[userEmail].Messages[messageId].Attachments.PostAsync(new FileAttachment
                        {
                            OdataType = "#microsoft.graph.fileAttachment",
                            Name = attachment.DisplayName ?? attachment.LongFileName ?? "attachment",
                            ContentType = attachment.MimeTag ?? "application/octet-stream",
                            ContentBytes = attachment.BinaryData
                        }, cancellationToken: token), "AddAttachment", token, 6).ConfigureAwait(false);
                    else if (!await UploadLargeAttachmentAsync(userEmail, messageId, entryId, attachment, tracker, token).ConfigureAwait(false))
                        history.FailedAttachments++;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    history.FailedAttachments++;
                    // PR_ATTACH_NUM and both ids are recorded so RetryFailedAsync can find the
                    // attachment in the file and the message on the server.
                    tracker.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Attachment '{attachment.DisplayName}' of messageId:{messageId}: {ex.Message}");
                }
            }
            // Marked after the attachment loop, so the next run skips the message while failed
            // attachments wait in the tracker for RetryFailedAsync.
            tracker.MarkMigrated(entryId, messageId);
            Log($"Migrated '{message.Subject}'");
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Logged and reported as false, so MigrateAsync counts a failure and moves on.
            Log($"[FAIL] Message '{message.Subject}': {ex.Message}");
            return false;
        }
    }

    // Retries throttling (429), 503, 504, network errors and timeouts; anything else is rethrown.
    private async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> action, string operation, CancellationToken token, int maxAttempts)
    {
        for (int attempt = 1; ; attempt++)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                // At maxAttempts the filter turns false and the last error is rethrown; a
                // TaskCanceledException counts as a timeout only while the caller's token is not
                // cancelled.
                return await action().ConfigureAwait(false);
            }
            catch (Exception ex) when (attempt < maxAttempts && ex switch
            {
                ApiException api => api.ResponseStatusCode is 429 or 503 or 504,
                HttpRequestException => true,
                TaskCanceledException or TimeoutException => !token.IsCancellationRequested,
                _ => false
            })
            {
                Log($"[RETRY {attempt}/{maxAttempts}] {operation}: {ex.Message}");
                // Waits double from 500 ms up to 30 s: with 6 attempts they are 500, 1000, 2000,
                // 4000 and 8000 ms, then the sixth failure is thrown.
                await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(30000, 500 * Math.Pow(2, attempt - 1))), token).ConfigureAwait(false);
            }
        }
    }

    private Task<UploadSession?> CreateAttachmentUploadSessionAsync(string userEmail, string messageId, AttachmentItem attachmentItem) =>
        _graphClient.Users[userEmail].Messages[messageId].Attachments.CreateUploadSession
            .PostAsync(new CreateUploadSessionPostRequestBody { AttachmentItem = attachmentItem });

    private static IEnumerable<EmailAddress> GetRecipients(MapiMessage message, MapiRecipientType type) =>
        message.Recipients.Where(r => r.RecipientType == type)
            .Select(r => new EmailAddress { Name = r.DisplayName, Address = r.EmailAddress });

    private static EmailAddress GetSender(MapiMessage message) =>
        new() { Name = message.SenderName, Address = message.SenderEmailAddress };

    private sealed partial class ResilientRetryHandler
    {
        /// <summary>
        /// Base delay doubled per attempt, capped at the maximum, plus 0 to 249 ms of jitter; with
        /// a 1 s base, attempt 3 waits 8000 ms plus jitter.
        /// </summary>
        private TimeSpan GetBackoffDelay(int attempt) => TimeSpan.FromMilliseconds(
            Math.Min(_maxDelay.TotalMilliseconds, _baseDelay.TotalMilliseconds * Math.Pow(2, attempt)) + Random.Shared.Next(0, 250));
    }
}
