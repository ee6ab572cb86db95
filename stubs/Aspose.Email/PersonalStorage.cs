// Stand-in for the paid Aspose.Email library (Aspose.Email.Storage.Pst): reads a mailbox written as
// JSON in place of an OST/PST file: {"Folders": [{"DisplayName", "ContainerClass", "Folders", "Messages"}]}.
using System.Text.Json;
using System.Text.Json.Serialization;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst;

public class MessageInfo(string entryId)
{
    public string EntryIdString { get; } = entryId;
}

public class FolderInfo
{
    public string DisplayName { get; set; } = "";
    public string ContainerClass { get; set; } = "";
    [JsonInclude] internal List<FolderInfo> Folders { get; set; } = [];
    [JsonInclude] internal List<MapiMessage> Messages { get; set; } = [];
    internal List<string> EntryIds { get; } = [];

    public int ContentCount => Messages.Count;
    public IList<FolderInfo> GetSubFolders() => Folders;
    public IList<MessageInfo> GetContents() => EntryIds.Select(id => new MessageInfo(id)).ToList();
    public IEnumerable<MapiMessage> EnumerateMapiMessages() => Messages;
}

public class PersonalStorage : IDisposable
{
    private readonly Dictionary<string, MapiMessage> _messages = new();

    public FolderInfo RootFolder { get; }

    private PersonalStorage(FolderInfo root)
    {
        RootFolder = root;
        Index(root, "");
    }

    public static PersonalStorage FromFile(string path)
    {
        FolderInfo? root;
        try
        {
            root = JsonSerializer.Deserialize<FolderInfo>(File.ReadAllText(path));
        }
        catch (JsonException)
        {
            root = null;
        }
        if (root == null || root.Folders.Count == 0)
            throw new InvalidDataException($"{Path.GetFileName(path)} is not in a mailbox format.");
        return new PersonalStorage(root);
    }

    // Entry ids come from the folder path and position, so a file gives the same ids on every load.
    private void Index(FolderInfo folder, string path)
    {
        for (int i = 0; i < folder.Messages.Count; i++)
        {
            var id = Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes($"{path}#{i}"));
            folder.Messages[i].Load();
            folder.EntryIds.Add(id);
            _messages[id] = folder.Messages[i];
        }
        foreach (var sub in folder.Folders) Index(sub, $"{path}/{sub.DisplayName}");
    }

    public MapiMessage ExtractMessage(MessageInfo info) => ExtractMessage(info.EntryIdString);

    public MapiMessage ExtractMessage(string entryId) =>
        _messages.TryGetValue(entryId, out var m) ? m : throw new KeyNotFoundException($"No message {entryId}");

    /// <summary>
    /// Dispose does nothing in this stub, whereas the library's PersonalStorage releases the file
    /// it opened.
    /// </summary>
    public void Dispose() { }
}
