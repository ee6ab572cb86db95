/*
 * Keeps the last opened file path and the saved credentials in a JSON settings file. Every public
 * method goes through UseAsync, which holds a one-slot semaphore while it reads the whole file
 * fresh and runs the given action on that data. Writing calls then save the data back, so reads
 * and writes of one instance never interleave. A missing file, or a file holding JSON null, reads
 * as fresh defaults.
 */
using System.Text.Json;
using JalviTix.Models;

namespace JalviTix.Services;

public class SettingsService : ISettingsService
{
    private readonly string _path;
    private readonly SemaphoreSlim _lock = new(1, 1);

    private class SettingsData
    {
        public string LastOpenedFilePath { get; set; } = "";
        /// <summary>
        /// NextId is stored in the file and only grows, so the id of a deleted entry is not handed
        /// out again.
        /// </summary>
        public int NextId { get; set; } = 1;
        public List<Credentials> Credentials { get; set; } = [];
    }

    public SettingsService(string? path = null)
    {
        // With no path given, it uses settings.json in an OstMigrator folder under the application
        // data folder, which GetFolderPath is told to create.
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "OstMigrator", "settings.json");
    }

    private async Task<T> UseAsync<T>(Func<SettingsData, T> action, bool save = false)
    {
        await _lock.WaitAsync();
        try
        {
            // Malformed JSON throws out of the call, and the finally block still releases the
            // semaphore.
            var data = File.Exists(_path)
                ? JsonSerializer.Deserialize<SettingsData>(await File.ReadAllTextAsync(_path)) ?? new()
                : new SettingsData();
            // The action works on data just read from disk, so changes it makes persist only when
            // save is true; editing the list returned by GetSavedCredentialsListAsync stores
            // nothing.
            var result = action(data);
            if (save)
            {
                // The constructor does not create the OstMigrator subfolder, so it is created
                // before each write; this does nothing when the folder exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(data));
            }
            return result;
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task<string> GetLastOpenedFilePathAsync() => UseAsync(d => d.LastOpenedFilePath);

    public Task SaveLastOpenedFilePathAsync(string filePath) => UseAsync(d => d.LastOpenedFilePath = filePath, true);

    /// <summary>
    /// Returns null when nothing is saved; otherwise the last entry, which is the most recently
    /// saved because SaveCredentialsAsync moves it to the end.
    /// </summary>
    public Task<Credentials> GetSavedCredentialsAsync() => UseAsync(d => d.Credentials.LastOrDefault()!);

    public Task<List<Credentials>> GetSavedCredentialsListAsync() => UseAsync(d => d.Credentials);

    // A pair that exists gets the new secret and its id back; the last saved stays at the end.
    public Task<int> SaveCredentialsAsync(Credentials credentials) => UseAsync(d =>
    {
        var saved = d.Credentials.FirstOrDefault(c => c.Tenant == credentials.Tenant && c.ClientId == credentials.ClientId);
        if (saved == null)
            saved = new Credentials { Id = d.NextId++, Tenant = credentials.Tenant, ClientId = credentials.ClientId };
        d.Credentials.Remove(saved);
        saved.Secret = credentials.Secret;
        d.Credentials.Add(saved);
        return saved.Id;
    }, true);

    /// <summary>
    /// An unknown id removes nothing, but the file is still rewritten.
    /// </summary>
    public Task DeleteCredentialsAsync(int id) => UseAsync(d => d.Credentials.RemoveAll(c => c.Id == id), true);

    public Task<(string Tenant, string ClientId, string Secret)> GetCredentialsByIdAsync(int credentialId) => UseAsync(d =>
    {
        var c = d.Credentials.FirstOrDefault(c => c.Id == credentialId);
        // With no match this returns default, so all three strings are null.
        return c == null ? default : (c.Tenant, c.ClientId, c.Secret);
    });

    public Task<(string Tenant, string ClientId)> GetCredentialsByTenantAndClientIdAsync(string tenantId, string clientId) => UseAsync(d =>
    {
        var c = d.Credentials.FirstOrDefault(c => c.Tenant == tenantId && c.ClientId == clientId);
        // With no match this returns default, a null tenant, which MainWindowViewModel reads as
        // "not saved yet".
        return c == null ? default : (c.Tenant, c.ClientId);
    });
}
