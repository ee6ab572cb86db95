using Aspose.Email.Storage.Pst;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalviTix.Models;
using JalviTix.Services;

namespace JalviTix.ViewModels;

public record FolderGroup(string Title, IReadOnlyList<FolderInfo> Folders);

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly IOSTDataService _dataService;
    private readonly ISettingsService _settingsService;
    private string? _loadedPath;

    [ObservableProperty] private string? _selectedFile;
    [ObservableProperty] private IReadOnlyList<FolderGroup> _folderGroups = [];
    [ObservableProperty] private string _status = "Open an .ost or .pst file.";
    [ObservableProperty] private object? _selectedNode;
    [ObservableProperty] private int _selectedTab;
    [ObservableProperty] private string _tenant = "";
    [ObservableProperty] private string _clientId = "";
    [ObservableProperty] private string _secret = "";
    [ObservableProperty] private IReadOnlyList<Credentials> _savedCredentials = [];
    [ObservableProperty] private Credentials? _selectedCredentials;

    public MailViewModel Mail { get; }
    public CalendarViewModel Calendar { get; }
    public ContactViewModel Contacts { get; }

    public MainWindowViewModel(IOSTDataService dataService, ISettingsService settingsService,
        MailViewModel mail, CalendarViewModel calendar, ContactViewModel contacts)
    {
        _dataService = dataService;
        _settingsService = settingsService;
        Mail = mail;
        Calendar = calendar;
        Contacts = contacts;
        _ = ReopenLastFileAsync();
        _ = LoadCredentialsAsync();
    }

    private async Task LoadCredentialsAsync()
    {
        SavedCredentials = await _settingsService.GetSavedCredentialsListAsync();
        if (await _settingsService.GetSavedCredentialsAsync() is { } last)
            (Tenant, ClientId, Secret) = (last.Tenant, last.ClientId, last.Secret);
    }

    [RelayCommand]
    private async Task SaveCredentialsAsync()
    {
        if (string.IsNullOrWhiteSpace(Tenant) || string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(Secret))
        {
            Status = "Tenant id, client id and client secret are all needed.";
            return;
        }
        var existing = await _settingsService.GetCredentialsByTenantAndClientIdAsync(Tenant, ClientId);
        await _settingsService.SaveCredentialsAsync(new Credentials { Tenant = Tenant, ClientId = ClientId, Secret = Secret });
        Status = existing.Tenant == null ? "Credentials saved." : "Credentials updated.";
        SavedCredentials = await _settingsService.GetSavedCredentialsListAsync();
    }

    async partial void OnSelectedCredentialsChanged(Credentials? value)
    {
        if (value != null)
            (Tenant, ClientId, Secret) = await _settingsService.GetCredentialsByIdAsync(value.Id);
    }

    [RelayCommand]
    private async Task DeleteCredentialsAsync()
    {
        if (SelectedCredentials == null)
            return;
        await _settingsService.DeleteCredentialsAsync(SelectedCredentials.Id);
        SavedCredentials = await _settingsService.GetSavedCredentialsListAsync();
    }

    private async Task ReopenLastFileAsync()
    {
        var path = await _settingsService.GetLastOpenedFilePathAsync();
        if (File.Exists(path))
            await OpenFileAsync(path);
    }

    [RelayCommand]
    private async Task OpenAsync()
    {
        var files = await App.TopLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open a mailbox file",
            FileTypeFilter = [new FilePickerFileType("Outlook mailbox") { Patterns = ["*.ost", "*.pst"] }]
        });
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (path != null)
            await OpenFileAsync(path);
    }

    public async Task OpenFileAsync(string path)
    {
        if (!await LoadFoldersAsync(path))
            return;
        if (!App.PstFiles.Contains(path))
            App.PstFiles.Add(path);
        SelectedFile = path;
        await _settingsService.SaveLastOpenedFilePathAsync(path);
    }

    partial void OnSelectedFileChanged(string? value)
    {
        if (value != null && value != _loadedPath)
            _ = LoadFoldersAsync(value);
    }

    // A folder loads the view model of its group's kind; task and note folders are only listed.
    partial void OnSelectedNodeChanged(object? value)
    {
        if (value is not FolderInfo folder)
            return;
        switch (FolderGroups.First(g => g.Folders.Contains(folder)).Title)
        {
            case "Mail":
                Mail.LoadFolder(folder);
                SelectedTab = 0;
                break;
            case "Calendar":
                Calendar.LoadFolder(folder);
                SelectedTab = 1;
                break;
            case "Contacts":
                Contacts.LoadFolder(folder);
                SelectedTab = 2;
                break;
        }
    }

    private async Task<bool> LoadFoldersAsync(string path)
    {
        try
        {
            FolderGroups =
            [
                new FolderGroup("Mail", (await _dataService.GetEmailFoldersAsync(path)).ToList()),
                new FolderGroup("Calendar", (await _dataService.GetCalendarFoldersAsync(path)).ToList()),
                new FolderGroup("Contacts", (await _dataService.GetContactFoldersAsync(path)).ToList()),
                new FolderGroup("Tasks", (await _dataService.GetTaskFoldersAsync(path)).ToList()),
                new FolderGroup("Notes", (await _dataService.GetNoteFoldersAsync(path)).ToList())
            ];
            _loadedPath = path;
            Status = $"Opened {Path.GetFileName(path)}";
            return true;
        }
        catch (Exception ex)
        {
            Status = $"Could not read {Path.GetFileName(path)} as a mailbox: {ex.Message}";
            return false;
        }
    }
}
