/*
 * Keeps, for each pair of mailbox file full path and lowercased email, which entry ids were
 * migrated to which message ids and which attachments failed, in a JSON file named by the first 32
 * hex digits of the pair's SHA-256. Every change rewrites the whole file under one lock, and reads
 * return copies.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace JalviTix.Helpers;

// What one mailbox file has already migrated into one target mailbox, kept across runs.
public class IncrementalHelper
{
    /// <summary>
    /// Records compare by value, so RemoveFailedAttachment drops an entry equal to one read back
    /// from the file.
    /// </summary>
    public record FailedAttachment(string EntryId, string MessageId, string AttachmentNumber);

    private class State
    {
        public Dictionary<string, string> Migrated { get; set; } = new();
        public List<FailedAttachment> FailedAttachments { get; set; } = [];
    }

    private readonly string _path;
    private readonly State _state;
    private readonly object _lock = new();

    public IncrementalHelper(string ostPath, string userEmail, string? folder = null)
    {
        folder ??= Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "OstMigrator", "Incremental");
        var key = $"{Path.GetFullPath(ostPath)}|{userEmail.ToLowerInvariant()}";
        _path = Path.Combine(folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..32] + ".json");
        // A missing file or a JSON null starts an empty state.
        _state = File.Exists(_path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(_path)) ?? new() : new();
    }

    public bool IsMigrated(string entryId)
    {
        lock (_lock) return _state.Migrated.ContainsKey(entryId);
    }

    /// <summary>
    /// Marking an entry id again overwrites its stored message id.
    /// </summary>
    public void MarkMigrated(string entryId, string messageId) => Change(s => s.Migrated[entryId] = messageId);

    public void MarkAttachmentAsFailed(string entryId, string messageId, string attachmentNumber) =>
        Change(s => s.FailedAttachments.Add(new FailedAttachment(entryId, messageId, attachmentNumber)));

    public List<FailedAttachment> GetFailedAttachments()
    {
        lock (_lock) return _state.FailedAttachments.ToList();
    }

    public void RemoveFailedAttachment(FailedAttachment failed) => Change(s => s.FailedAttachments.Remove(failed));

    private void Change(Action<State> change)
    {
        lock (_lock)
        {
            change(_state);
            // Creating the folder before writing lets the first change succeed when it does not
            // exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(_state));
        }
    }
}
