/*
 * Builds Microsoft Graph messages from MAPI messages read with Aspose.Email, and uploads their
 * large attachments through Graph upload sessions. The two upload routines make up to six attempts
 * each, back off between them, refresh the message id after a 412, and report a final failure to
 * the incremental tracker. BuildGraphMessage and GetInternetHeaders map subject, body, recipients,
 * times, flags, importance and transport headers onto Graph models. RtfToPlainText strips RTF
 * markup. A nested DelegatingHandler retries HTTP sends on throttling and transient errors,
 * waiting for a delay or for connectivity to return. The shared _graphClient carries the uploads
 * and refreshes, and Dispose releases it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Channels;
using Aspose.Email.Mapi;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders.Item.ChildFolders;
using MenuHelper = JalviTix.MenuHelper;
using HistoryInfoModel = JalviTix.Models.HistoryInfo;
using System.Net.Mail;

namespace JalviTix.Helpers
{
    public partial class GraphOfficeHelper : IDisposable
    {
        // Large attachment upload with bounded retry
        private async Task<bool> UploadLargeAttachmentAsync(string userEmail, string messageId, string entryId, MapiAttachment attachment, IncrementalHelper tracker, CancellationToken token)
        {
            // The outer try turns any exception outside the per-attempt handlers into a logged
            // false result, without marking the attachment failed. That includes cancellation:
            // ThrowIfCancellationRequested at the top of each attempt sits outside the inner try,
            // so a canceled token ends in false rather than in a thrown
            // OperationCanceledException.
            try
            {
                var name = attachment.DisplayName ?? attachment.LongFileName ?? "attachment";
                // Integer division truncates at each step, so the logged size is whole mebibytes
                // rounded down. For example, 5,500,000 bytes gives 5,371 and then 5, and anything
                // under 1,048,576 bytes logs as 0MB.
                var sizeMb = attachment.BinaryData.Length / 1024 / 1024;

                // The attachment metadata is built once and reused for every attempt's new upload
                // session. Size is the exact byte count, and the content type falls back to
                // application/octet-stream when the MIME tag is null.
                var attachmentItem = new AttachmentItem
                {
                    AttachmentType = AttachmentType.File,
                    Name = name,
                    Size = attachment.BinaryData.Length,
                    ContentType = attachment.MimeTag ?? "application/octet-stream"
                };

                // These keep the most recent failure for the final log; when both are set, the
                // ServiceException branch is the one reported.
                Microsoft.Graph.ServiceException? lastServiceEx = null;
                Exception? lastEx = null;
                // Up to six attempts. Each attempt opens a fresh upload session, so a session that
                // stopped part way is never carried into the next attempt.
                for (int attempt = 1; attempt <= 6; attempt++)
                {
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        var session = await ExecuteWithRetryAsync(
                            async () => await CreateAttachmentUploadSessionAsync(userEmail, messageId, attachmentItem).ConfigureAwait(false),
                            $"CreateAttachmentUploadSession_Attempt{attempt}", token, 6).ConfigureAwait(false);

                        // A null session or a blank upload URL counts as a failed attempt.
                        // continue skips any delay and leaves lastServiceEx and lastEx as they
                        // were, so an earlier exception can still be the one reported at the end.
                        if (session == null || string.IsNullOrWhiteSpace(session.UploadUrl))
                        {
                            Log($"[ATTEMPT {attempt}/6] Failed to create upload session for '{name}' (Size:{sizeMb}MB), messageId:{messageId}");
                            continue; // retry
                        }

                        // The stream is a read-only view over the attachment bytes, rebuilt per
                        // attempt so each upload starts at position zero; using disposes it when
                        // the iteration ends.
                        using var stream = new MemoryStream(attachment.BinaryData, writable: false);
                        // The task sends the stream in chunks of LargeUploadChunkBytes to the
                        // session's upload URL through the Graph client's request adapter.
                        var largeTask = new LargeFileUploadTask<AttachmentItem>(session, stream, LargeUploadChunkBytes, _graphClient.RequestAdapter);

                        var uploadResult = await ExecuteWithRetryAsync(
                            async () => await largeTask.UploadAsync().ConfigureAwait(false),
                            $"LargeUpload_UploadAsync_Attempt{attempt}", token, 6).ConfigureAwait(false);

                        // Only an explicit UploadSucceeded of true counts; a null result falls
                        // through to the resume step.
                        if (uploadResult?.UploadSucceeded == true)
                        {
                            return true; // success
                        }

                        // If the upload reports incomplete, attempt to resume
                        uploadResult = await ExecuteWithRetryAsync(
                            async () => await largeTask.ResumeAsync().ConfigureAwait(false),
                            $"LargeUpload_ResumeAsync_Attempt{attempt}", token, 6).ConfigureAwait(false);

                        // Resume is tried once per attempt. If it also does not succeed, the
                        // attempt ends and the next one opens a new session.
                        if (uploadResult?.UploadSucceeded == true)
                        {
                            return true;
                        }

                        // Incomplete after resume -> next attempt
                        Log($"[ATTEMPT {attempt}/6] Upload did not complete for '{name}' (messageId:{messageId}). Retrying...");
                        // Clearing both fields means that if the sixth attempt ends this way, the
                        // failure log takes the plain branch with no error text, even if earlier
                        // attempts threw.
                        lastServiceEx = null; lastEx = null;
                        continue;
                    }
                    catch (Microsoft.Graph.ServiceException ex)
                    {
                        lastServiceEx = ex;
                        // A 412 triggers a fresh read of the message instead of the normal
                        // backoff. The GET selects only the id, and after it there is a fixed 500
                        // ms pause.
                        if (ex.ResponseStatusCode == 412)
                        {
                            Log($"[412][ATTEMPT {attempt}/6] Conflict for messageId:{messageId}. Refreshing message state. Raw:{ex.RawResponseBody}");
                            try
                            {
                                var refreshed = await ExecuteWithRetryAsync(() => _graphClient.Users[userEmail]
                                    .Messages[messageId].GetAsync(req =>
                                    {
                                        req.QueryParameters.Select = new[] { "id" };
                                    }), "RefreshMessageAfter412", token, 6).ConfigureAwait(false);
                                // A null result or missing id keeps the old value. messageId is a
                                // parameter, so the new id affects only later attempts and the
                                // failure record inside this call, not the caller's copy.
                                messageId = refreshed?.Id ?? messageId;
                                // The pause observes the token. Cancellation here raises
                                // TaskCanceledException, which the catch below logs; the next
                                // attempt's ThrowIfCancellationRequested then ends the method with
                                // false.
                                await Task.Delay(TimeSpan.FromMilliseconds(500), token).ConfigureAwait(false);
                                continue;
                            }
                            catch (Exception ex412)
                            {
                                // A failed refresh moves straight to the next attempt with no
                                // delay.
                                Log($"[412] Refresh message failed for messageId:{messageId}: {ex412.Message}");
                                continue; // move to next attempt
                            }
                        }
                        else
                        {
                            Log($"[ATTEMPT {attempt}/6] ServiceException during large upload for messageId:{messageId}: {ex.ResponseStatusCode} {ex.Message}. Raw:{ex.RawResponseBody}");
                            // Other service errors wait as GetRetryDelay decides. The empty catch
                            // swallows cancellation of the wait and leaves it to the next
                            // attempt's token check.
                            var delay = GetRetryDelay(ex, attempt);
                            try { await Task.Delay(delay, token).ConfigureAwait(false); } catch { }
                            // continue to next attempt
                        }
                    }
                    catch (TaskCanceledException ex) when (!token.IsCancellationRequested)
                    {
                        // The filter admits only timeouts, with the caller's token still live.
                        // When the token is canceled, the exception falls to the general handler
                        // below and is logged as unexpected; the next token check then ends the
                        // loop.
                        lastEx = ex;
                        Log($"[ATTEMPT {attempt}/6] Upload timed out for messageId:{messageId}: {ex.Message}. Retrying...");
                        // continue to next attempt
                    }
                    catch (Exception innerEx)
                    {
                        // Any other exception is logged and retried at once, with no delay between
                        // attempts.
                        lastEx = innerEx;
                        Log($"[ATTEMPT {attempt}/6] Unexpected error during large upload for messageId:{messageId}: {innerEx.Message}. Retrying...");
                        // continue to next attempt
                    }
                }

                // FAIL FAST after all attempts exhausted
                if (lastServiceEx != null)
                {
                    // All three branches record the same failure: entry id, the possibly refreshed
                    // messageId and the attachment number read from PR_ATTACH_NUM. Only the log
                    // detail differs. The null-conditional call skips recording when no tracker is
                    // given.
                    tracker?.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Large attachment upload failed after 6 attempts for messageId:{messageId}, attachment:'{name}', size:{sizeMb}MB. Last error: {lastServiceEx.ResponseStatusCode} {lastServiceEx.Message}. Raw:{lastServiceEx.RawResponseBody}");
                }
                else if (lastEx != null)
                {
                    tracker?.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Large attachment upload failed after 6 attempts for messageId:{messageId}, attachment:'{name}', size:{sizeMb}MB. Last error: {lastEx.Message}");
                }
                else
                {
                    tracker?.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Large attachment upload failed after 6 attempts for messageId:{messageId}, attachment:'{name}', size:{sizeMb}MB.");
                }
                return false;
            }
            catch (Exception ex)
            {
                // The name fallback is computed again because the local name is out of scope in
                // this catch.
                Log($"Large attachment upload initialization error for messageId:{messageId}, attachment:'{attachment.DisplayName ?? attachment.LongFileName ?? "attachment"}': {ex.Message}");
                return false;
            }

            // Chooses the wait after a non-412 service error. A numeric Retry-After is honored but
            // capped at 120 seconds, so 300 becomes 120. A date form gives the time left until
            // that moment, uncapped, and a date already past falls through to the backoff.
            static TimeSpan GetRetryDelay(Microsoft.Graph.ServiceException ex, int attempt)
            {
                // Any failure while reading the headers is swallowed, and the computed backoff
                // below is used instead.
                try
                {
                    if (ex.ResponseHeaders != null && ex.ResponseHeaders.TryGetValues("Retry-After", out var values))
                    {
                        var raw = values.FirstOrDefault();
                        if (int.TryParse(raw, out var seconds) && seconds >= 0)
                        {
                            return TimeSpan.FromSeconds(Math.Min(120, seconds));
                        }
                        if (DateTimeOffset.TryParse(raw, out var retryAt))
                        {
                            var wait = retryAt - DateTimeOffset.UtcNow;
                            if (wait > TimeSpan.Zero)
                            {
                                return wait;
                            }
                        }
                    }
                }
                catch { }
                // The backoff is 250 ms times 2 to the power of the attempt, plus 100 to 399 ms of
                // jitter. Attempt 1 gives 500 ms, attempt 3 gives 2,000 ms and attempt 6 gives
                // 16,000 ms. The 30,000 ms cap applies from attempt 7 on.
                var jitter = new Random().Next(100, 400);
                return TimeSpan.FromMilliseconds(Math.Min(30000, (int)(Math.Pow(2, Math.Min(10, attempt)) * 250)) + jitter);
            }
        }

        // Retry failed large attachments with same resilient strategy
        private async Task<bool> UploadFailedLargeAttachmentAsync(string userEmail, string messageId, string entryId, MapiAttachment attachment, HistoryInfoModel history, IncrementalHelper tracker, CancellationToken token)
        {
            // Follows the same session, upload, resume, 412-refresh and backoff steps as
            // UploadLargeAttachmentAsync, with the same success and failure rules. The tracker is
            // called here without a null check, so it must be supplied.
            try
            {
                var name = attachment.DisplayName ?? attachment.LongFileName ?? "attachment";
                var sizeMb = attachment.BinaryData.Length / 1024 / 1024;

                var attachmentItem = new AttachmentItem
                {
                    AttachmentType = AttachmentType.File,
                    Name = name,
                    Size = attachment.BinaryData.Length,
                    ContentType = attachment.MimeTag ?? "application/octet-stream"
                };

                Microsoft.Graph.ServiceException? lastServiceEx = null;
                Exception? lastEx = null;
                // As above, cancellation checked here escapes the inner try and reaches the outer
                // catch, which returns false.
                for (int attempt = 1; attempt <= 6; attempt++)
                {
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        var session = await ExecuteWithRetryAsync(
                            async () => await CreateAttachmentUploadSessionAsync(userEmail, messageId, attachmentItem).ConfigureAwait(false),
                            $"CreateAttachmentUploadSession_Attempt{attempt}", token, 6).ConfigureAwait(false);

                        if (session == null || string.IsNullOrWhiteSpace(session.UploadUrl))
                        {
                            Log($"[ATTEMPT {attempt}/6] Failed to create upload session for '{name}' (Size:{sizeMb}MB), messageId:{messageId}");
                            continue; // retry
                        }

                        using var stream = new MemoryStream(attachment.BinaryData, writable: false);
                        var largeTask = new LargeFileUploadTask<AttachmentItem>(session, stream, LargeUploadChunkBytes, _graphClient.RequestAdapter);

                        var uploadResult = await ExecuteWithRetryAsync(
                            async () => await largeTask.UploadAsync().ConfigureAwait(false),
                            $"LargeUpload_UploadAsync_Attempt{attempt}", token, 6).ConfigureAwait(false);

                        if (uploadResult?.UploadSucceeded == true)
                        {
                            return true;
                        }

                        // If the upload reports incomplete, attempt to resume
                        uploadResult = await ExecuteWithRetryAsync(
                            async () => await largeTask.ResumeAsync().ConfigureAwait(false),
                            $"LargeUpload_ResumeAsync_Attempt{attempt}", token, 6).ConfigureAwait(false);

                        if (uploadResult?.UploadSucceeded == true)
                        {
                            return true;
                        }

                        Log($"[ATTEMPT {attempt}/6] Upload did not complete for '{name}' (messageId:{messageId}). Retrying...");
                        lastServiceEx = null; lastEx = null;
                        continue;
                    }
                    catch (Microsoft.Graph.ServiceException ex)
                    {
                        lastServiceEx = ex;
                        // There is no else here. Every path through the 412 block ends in
                        // continue, so the log and backoff below run only for other status codes.
                        if (ex.ResponseStatusCode == 412)
                        {
                            Log($"[412][ATTEMPT {attempt}/6] Conflict for messageId:{messageId}. Refreshing message state. Raw:{ex.RawResponseBody}");
                            try
                            {
                                var refreshed = await ExecuteWithRetryAsync(() => _graphClient.Users[userEmail]
                                    .Messages[messageId].GetAsync(req =>
                                    {
                                        req.QueryParameters.Select = new[] { "id" };
                                    }), "RefreshMessageAfter412", token, 6).ConfigureAwait(false);
                                // The refreshed id is also the one passed to
                                // MarkAttachmentAsFailed if all six attempts fail.
                                messageId = refreshed?.Id ?? messageId;
                                await Task.Delay(TimeSpan.FromMilliseconds(500), token).ConfigureAwait(false);
                                continue;
                            }
                            catch (Exception ex412)
                            {
                                Log($"[412] Refresh message failed for messageId:{messageId}: {ex412.Message}");
                                continue;
                            }
                        }
                        Log($"[ATTEMPT {attempt}/6] ServiceException during large upload for messageId:{messageId}: {ex.ResponseStatusCode} {ex.Message}. Raw:{ex.RawResponseBody}");
                        var delay = GetRetryDelay(ex, attempt);
                        // If the wait is canceled, the swallowed exception is followed by the next
                        // attempt's token check, which throws into the outer catch.
                        try { await Task.Delay(delay, token).ConfigureAwait(false); } catch { }
                        // go to next attempt
                    }
                    catch (TaskCanceledException ex) when (!token.IsCancellationRequested)
                    {
                        lastEx = ex;
                        Log($"[ATTEMPT {attempt}/6] Upload timed out for messageId:{messageId}: {ex.Message}. Retrying...");
                        // continue to next attempt
                    }
                    catch (Exception innerEx)
                    {
                        lastEx = innerEx;
                        Log($"[ATTEMPT {attempt}/6] Unexpected error during large upload for messageId:{messageId}: {innerEx.Message}. Retrying...");
                        // continue to next attempt
                    }
                }

                // tracker is dereferenced directly. If it is null, the failure record throws, and
                // the outer catch logs an initialization error and returns false.
                if (lastServiceEx != null)
                {
                    tracker.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Large attachment upload failed after 6 attempts for messageId:{messageId}, attachment:'{name}', size:{sizeMb}MB. Last error: {lastServiceEx.ResponseStatusCode} {lastServiceEx.Message}. Raw:{lastServiceEx.RawResponseBody}");
                }
                else if (lastEx != null)
                {
                    tracker.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Large attachment upload failed after 6 attempts for messageId:{messageId}, attachment:'{name}', size:{sizeMb}MB. Last error: {lastEx.Message}");
                }
                else
                {
                    tracker.MarkAttachmentAsFailed(entryId, messageId, attachment.Properties[MapiPropertyTag.PR_ATTACH_NUM].ToString());
                    Log($"[FAIL] Large attachment upload failed after 6 attempts for messageId:{messageId}, attachment:'{name}', size:{sizeMb}MB.");
                }
                return false;
            }
            catch (Exception ex)
            {
                Log($"Large attachment upload initialization error for messageId:{messageId}, attachment:'{attachment.DisplayName ?? attachment.LongFileName ?? "attachment"}': {ex.Message}");
                return false;
            }

            static TimeSpan GetRetryDelay(Microsoft.Graph.ServiceException ex, int attempt)
            {
                try
                {
                    if (ex.ResponseHeaders != null && ex.ResponseHeaders.TryGetValues("Retry-After", out var values))
                    {
                        var raw = values.FirstOrDefault();
                        if (int.TryParse(raw, out var seconds) && seconds >= 0)
                        {
                            return TimeSpan.FromSeconds(Math.Min(120, seconds));
                        }
                        if (DateTimeOffset.TryParse(raw, out var retryAt))
                        {
                            var wait = retryAt - DateTimeOffset.UtcNow;
                            if (wait > TimeSpan.Zero)
                            {
                                return wait;
                            }
                        }
                    }
                }
                catch { }
                // For example, attempt 2 gives 2 squared times 250, which is 1,000 ms, plus
                // jitter, so between 1,100 and 1,399 ms.
                var jitter = new Random().Next(100, 400);
                return TimeSpan.FromMilliseconds(Math.Min(30000, (int)(Math.Pow(2, Math.Min(10, attempt)) * 250)) + jitter);
            }
        }

        // -------------------
        // Build Graph message
        // -------------------
        private Message BuildGraphMessage(MapiMessage message, string folderDisplayName)
        {
            // Converting to UTC before the round-trip "o" format makes the text end in Z whatever
            // the stored DateTime kind was.
            var deliveryTime = message.DeliveryTime.ToUniversalTime().ToString("o");
            // DateTime.MinValue marks a missing submit time. The delivery time stands in, so both
            // SystemTime properties always carry a value.
            var clientSubmitTime = message.ClientSubmitTime != DateTime.MinValue
                ? message.ClientSubmitTime.ToUniversalTime().ToString("o")
                : deliveryTime;

            // A non-empty HTML body wins; otherwise the plain body is sent as text, or an empty
            // string when it is null. To, Cc and Bcc come from GetRecipients by recipient type,
            // and IsRead mirrors MSGFLAG_READ. Importance starts as Normal and is adjusted below.
            var graphMessage = new Message
            {
                Subject = message.Subject ?? "(No Subject)",
                Body = new ItemBody
                {
                    ContentType = !string.IsNullOrEmpty(message.BodyHtml) ? BodyType.Html : BodyType.Text,
                    Content = !string.IsNullOrEmpty(message.BodyHtml) ? message.BodyHtml : message.Body ?? ""
                },
                ToRecipients = GetRecipients(message, MapiRecipientType.MAPI_TO)
                    .Select(r => new Recipient { EmailAddress = r }).ToList(),
                CcRecipients = GetRecipients(message, MapiRecipientType.MAPI_CC)
                    .Select(r => new Recipient { EmailAddress = r }).ToList(),
                BccRecipients = GetRecipients(message, MapiRecipientType.MAPI_BCC)
                    .Select(r => new Recipient { EmailAddress = r }).ToList(),
                From = new Recipient { EmailAddress = GetSender(message) },
                IsRead = message.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ),
                Importance = Importance.Normal,
                SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>
                {
                    new SingleValueLegacyExtendedProperty { Id = "SystemTime 0x0E06", Value = deliveryTime },
                    new SingleValueLegacyExtendedProperty { Id = "SystemTime 0x0039", Value = clientSubmitTime }
                },
                Categories = message.Categories?.ToList() ?? new List<string>()
            };

            // Every folder except one named Drafts, compared case-insensitively, gets an extra
            // Integer 0x0E07 property with value 4. folderDisplayName must not be null, because
            // Equals is called on it.
            if (!folderDisplayName.Equals("Drafts", StringComparison.OrdinalIgnoreCase))
            {
                graphMessage.SingleValueExtendedProperties.Add(new SingleValueLegacyExtendedProperty
                {
                    Id = "Integer 0x0E07",
                    Value = "4"
                });
            }

            // A PR_IMPORTANCE of 2 maps to High and 0 maps to Low. Any other value, including 1,
            // keeps Normal.
            var msgImportance = message.GetPropertyInt32(MapiPropertyTag.PR_IMPORTANCE);
            if (msgImportance == 2) graphMessage.Importance = Importance.High;
            else if (msgImportance == 0) graphMessage.Importance = Importance.Low;

            return graphMessage;
        }

        /// <summary>
        /// Returns an empty list when the message has no transport header property or that property
        /// is empty. Otherwise headers come back in the order they appear.
        /// </summary>
        private List<InternetMessageHeader> GetInternetHeaders(MapiMessage message)
        {
            var headers = new List<InternetMessageHeader>();
            foreach (var prop in message.Properties)
            {
                // Every property is visited, but only the transport headers entry is parsed.
                if (prop.Key == MapiPropertyTag.PR_TRANSPORT_MESSAGE_HEADERS)
                {
                    var val = prop.Value;
                    if (val != null)
                    {
                        string strVal = val.GetString();
                        if (!string.IsNullOrEmpty(strVal))
                        {
                            using (var reader = new StringReader(strVal))
                            {
                                string? line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    // Only the first colon splits, so values that contain colons
                                    // (times, addresses) stay whole. A folded continuation line
                                    // (starting with white space) joins the header before it;
                                    // other lines without a colon, or starting with one, are skipped.
                                    var colonIndex = line.IndexOf(':');
                                    // For example, "Received: from a" followed by a tab-indented
                                    // "by b" gives one header whose value is "from a by b".
                                    // "Subject: Re: hi" gives the name Subject and the value "Re:
                                    // hi". An indented line that comes before any header is
                                    // handled like any other line.
                                    if (line.Length > 0 && char.IsWhiteSpace(line[0]) && headers.Count > 0)
                                        headers[^1].Value += " " + line.Trim();
                                    else if (colonIndex > 0)
                                    {
                                        string name = line.Substring(0, colonIndex).Trim();
                                        string value = line.Substring(colonIndex + 1).Trim();
                                        headers.Add(new InternetMessageHeader { Name = name, Value = value });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return headers;
        }

        // -------------------
        // Convert RTF to plain text
        // -------------------
        private string RtfToPlainText(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
                return string.Empty;

            try
            {
                // Removes each backslash control word with its letters and digits, and every
                // brace; other text stays. "{\rtf1 Hello\par}" becomes " Hello" and then "Hello".
                // Control symbols such as a backslash followed by an apostrophe and hex digits are
                // not matched and remain in the output.
                string text = Regex.Replace(rtf, @"\\[a-zA-Z0-9]+|[{}]", string.Empty);
                return text.Trim();
            }
            catch
            {
                // A regex failure gives the same empty result as empty input.
                return string.Empty;
            }
        }

        /// <summary>
        /// Releases _graphClient, which carries the uploads and message refreshes. SuppressFinalize
        /// tells the runtime that no finalizer needs to run for this instance.
        /// </summary>
        public void Dispose()
        {
            _graphClient?.Dispose();
            GC.SuppressFinalize(this);
        }

        private sealed partial class ResilientRetryHandler : DelegatingHandler
        {
            /// <summary>
            /// These limits are fixed at construction. _maxDelay bounds only date-form Retry-After
            /// waits in GetDelay.
            /// </summary>
            private readonly int _maxRetries;
            private readonly TimeSpan _baseDelay;
            private readonly TimeSpan _maxDelay;

            public ResilientRetryHandler(int maxRetries, TimeSpan baseDelay, TimeSpan maxDelay)
            {
                // A negative count becomes 0, so the first response is returned and the first
                // error propagates without any retry.
                _maxRetries = Math.Max(0, maxRetries);
                _baseDelay = baseDelay;
                _maxDelay = maxDelay;
            }

            /// <summary>
            /// Each pass waits while offline and then sends. It either returns the response, or
            /// disposes it, waits and sends the same request again. For example, with _maxRetries
            /// of 3, a 429 on passes 0, 1 and 2 is retried, and the response from pass 3 is
            /// returned whatever its status, so there are at most four sends.
            /// </summary>
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                int attempt = 0;
                while (true)
                {
                    try
                    {
                        await ConnectivityHelper.WaitIfOfflineAsync(cancellationToken).ConfigureAwait(false);
                        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                        if (!ShouldRetry(response, attempt))
                        {
                            return response;
                        }

                        var delay = GetDelay(response, attempt);
                        // The retried response is disposed before waiting so its content and
                        // connection are freed; only the final response reaches the caller.
                        response.Dispose();
                        // The wait ends when the delay elapses or connectivity returns, whichever
                        // comes first. WhenAny does not rethrow, so a canceled delay simply ends
                        // the wait and the loop goes on to the next pass.
                        await Task.WhenAny(Task.Delay(delay, cancellationToken), ConnectivityHelper.WaitForNextOnlineAsync(cancellationToken)).ConfigureAwait(false);
                        attempt++;
                    }
                    catch (HttpRequestException) when (attempt < _maxRetries)
                    {
                        // Network errors are retried with GetBackoffDelay while attempts remain.
                        // Once attempt reaches _maxRetries, the filter fails and the exception
                        // propagates.
                        await Task.WhenAny(Task.Delay(GetBackoffDelay(attempt), cancellationToken), ConnectivityHelper.WaitForNextOnlineAsync(cancellationToken)).ConfigureAwait(false);
                        attempt++;
                    }
                    catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested && attempt < _maxRetries)
                    {
                        // A cancellation while the caller's token is still live is treated as a
                        // timeout and retried the same way. If the token is canceled, the filter
                        // lets the exception propagate at once.
                        await Task.WhenAny(Task.Delay(GetBackoffDelay(attempt), cancellationToken), ConnectivityHelper.WaitForNextOnlineAsync(cancellationToken)).ConfigureAwait(false);
                        attempt++;
                    }
                }
            }

            /// <summary>
            /// Retries only 429, 503 and 504, plus 403 when it carries Retry-After. Everything
            /// else, including 500 and 502, is returned at once, and nothing is retried once
            /// attempt reaches _maxRetries.
            /// </summary>
            private bool ShouldRetry(HttpResponseMessage response, int attempt)
            {
                if (attempt >= _maxRetries)
                {
                    return false;
                }

                int status = (int)response.StatusCode;
                if (status == 429 || status == 503 || status == 504)
                {
                    return true;
                }

                if (status == 403 && response.Headers.Contains("Retry-After"))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Seconds from Retry-After are used as given, with no cap, unlike the 120-second limit
            /// in the attachment loop. A date is used only when it is still in the future and
            /// shorter than _maxDelay. A date further off, like a missing or unparsable header,
            /// falls back to GetBackoffDelay: a date ten minutes ahead with a _maxDelay of two
            /// minutes uses the backoff.
            /// </summary>
            private TimeSpan GetDelay(HttpResponseMessage response, int attempt)
            {
                if (response.Headers.TryGetValues("Retry-After", out var values))
                {
                    var raw = values.FirstOrDefault();
                    if (int.TryParse(raw, out var seconds) && seconds >= 0)
                    {
                        return TimeSpan.FromSeconds(seconds);
                    }
                    if (DateTimeOffset.TryParse(raw, out var retryAt))
                    {
                        var wait = retryAt - DateTimeOffset.UtcNow;
                        if (wait > TimeSpan.Zero && wait < _maxDelay)
                        {
                            return wait;
                        }
                    }
                }
                return GetBackoffDelay(attempt);
            }
        }
    }
}
