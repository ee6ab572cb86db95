/*
 * Finds the folders of one kind in a mailbox file. Each public method passes a container-class
 * prefix to GetFoldersAsync. GetFoldersAsync runs on a worker thread and opens each path only
 * once, keeping the storage in a dictionary shared by all calls and guarded by a lock. It then
 * walks the whole folder tree depth first and collects every folder whose class starts with that
 * prefix, ignoring case.
 */
using Aspose.Email.Storage.Pst;

namespace JalviTix.Services;

public class OSTDataService : IOSTDataService
{
    /// <summary>
    /// Storages stay cached for the life of the service, so a path is opened from disk only on its
    /// first request.
    /// </summary>
    private readonly Dictionary<string, PersonalStorage> _storages = new();

    public Task<IEnumerable<FolderInfo>> GetEmailFoldersAsync(string ostFilePath) => GetFoldersAsync(ostFilePath, "IPF.Note");
    public Task<IEnumerable<FolderInfo>> GetContactFoldersAsync(string ostFilePath) => GetFoldersAsync(ostFilePath, "IPF.Contact");
    public Task<IEnumerable<FolderInfo>> GetCalendarFoldersAsync(string ostFilePath) => GetFoldersAsync(ostFilePath, "IPF.Appointment");
    public Task<IEnumerable<FolderInfo>> GetTaskFoldersAsync(string ostFilePath) => GetFoldersAsync(ostFilePath, "IPF.Task");
    public Task<IEnumerable<FolderInfo>> GetNoteFoldersAsync(string ostFilePath) => GetFoldersAsync(ostFilePath, "IPF.StickyNote");

    private Task<IEnumerable<FolderInfo>> GetFoldersAsync(string path, string containerClass) => Task.Run(() =>
    {
        PersonalStorage storage;
        lock (_storages)
        {
            if (!_storages.TryGetValue(path, out storage!))
                _storages[path] = storage = PersonalStorage.FromFile(path);
        }
        var found = new List<FolderInfo>();
        Walk(storage.RootFolder, containerClass, found);
        return (IEnumerable<FolderInfo>)found;
    });

    /// <summary>
    /// Only descendants are tested, never the folder passed in, so the root itself is not listed.
    /// </summary>
    private static void Walk(FolderInfo folder, string containerClass, List<FolderInfo> found)
    {
        foreach (var sub in folder.GetSubFolders())
        {
            // This is a prefix match, so "IPF.Note" also matches "IPF.Note.Other"; a null class
            // never matches.
            if (sub.ContainerClass?.StartsWith(containerClass, StringComparison.OrdinalIgnoreCase) == true)
                found.Add(sub);
            Walk(sub, containerClass, found);
        }
    }
}
