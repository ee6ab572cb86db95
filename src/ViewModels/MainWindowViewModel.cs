using Aspose.Email.Storage.Pst;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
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
