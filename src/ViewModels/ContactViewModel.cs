/*
 * Lists the contacts in one folder. LoadFolder keeps only the items that convert to contacts and
 * selects the first one, or null if there are none.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalviTix.ViewModels;

public partial class ContactViewModel : ViewModelBase
{
    [ObservableProperty] private IReadOnlyList<MapiContact> _contacts = [];
    [ObservableProperty] private MapiContact? _selectedContact;

    public void LoadFolder(FolderInfo folder)
    {
        Contacts = folder.EnumerateMapiMessages().Select(m => m.ToMapiMessageItem()).OfType<MapiContact>().ToList();
        SelectedContact = Contacts.FirstOrDefault();
    }
}
