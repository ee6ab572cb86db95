using Aspose.Email.Mapi;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Messages.Item.Attachments.CreateUploadSession;
using Microsoft.Kiota.Abstractions;

namespace JalviTix.Helpers
{
    public partial class GraphOfficeHelper
    {
        // Upload sessions take chunks in multiples of 320 KiB.
        private const int LargeUploadChunkBytes = 320 * 1024 * 8;

        private readonly GraphServiceClient _graphClient = null!;
        private readonly Action<string>? _log;

        private void Log(string message) => _log?.Invoke(message);

        // Retries throttling (429), 503, 504, network errors and timeouts; anything else is rethrown.
        private async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> action, string operation, CancellationToken token, int maxAttempts)
        {
            for (int attempt = 1; ; attempt++)
            {
                token.ThrowIfCancellationRequested();
                try
                {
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
            private TimeSpan GetBackoffDelay(int attempt) => TimeSpan.FromMilliseconds(
                Math.Min(_maxDelay.TotalMilliseconds, _baseDelay.TotalMilliseconds * Math.Pow(2, attempt)) + Random.Shared.Next(0, 250));
        }
    }
}
