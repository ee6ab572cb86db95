/*
 * Lists every message in one folder and selects the first, or null when the folder is empty.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalviTix.ViewModels;

public partial class MailViewModel : ViewModelBase
{
    [ObservableProperty] private IReadOnlyList<MapiMessage> _messages = [];
    [ObservableProperty] private MapiMessage? _selectedMessage;

    public void LoadFolder(FolderInfo folder)
    {
        Messages = folder.EnumerateMapiMessages().ToList();
        SelectedMessage = Messages.FirstOrDefault();
    }
}
