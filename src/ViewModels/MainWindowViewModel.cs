/*
 * Drives the main window: it opens a mailbox file, shows its folders, manages saved credentials
 * and runs migrations to a target mailbox. Opening a file loads five folder groups from the data
 * service, then adds the path to App.PstFiles and to the settings. Selecting a folder hands it to
 * the mail, calendar or contacts view model. Migration and retry run off the UI thread through
 * GraphOfficeHelper and an IncrementalHelper for the file and mailbox. They post log lines back to
 * the UI thread and keep the resulting history for a later retry.
 */
using System.Collections.ObjectModel;
using System.Net.Mail;
using Aspose.Email.Storage.Pst;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalviTix.Helpers;
using JalviTix.Models;
using JalviTix.Services;

namespace JalviTix.ViewModels;

public record FolderGroup(string Title, IReadOnlyList<FolderInfo> Folders);

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly IOSTDataService _dataService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// This is the path whose folders FolderGroups shows. It is set only after a load succeeds,
    /// which lets OnSelectedFileChanged skip reloading the same file.
    /// </summary>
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
    [ObservableProperty] private string _targetMailbox = "";
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private int _progress;
    [ObservableProperty] private string _summary = "";
    [ObservableProperty] private int _failedCount;
    private CancellationTokenSource? _cancellation;
    /// <summary>
    /// Holds the result of the latest finished run.
    /// </summary>
    private HistoryInfo? _history;
    private readonly IProgress<int> _progressReporter;

    public ObservableCollection<string> LogLines { get; } = new();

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
        // Progress<int> posts each report to the synchronization context that is current when the
        // view model is built, so percentages sent from the worker thread update Progress there.
        _progressReporter = new Progress<int>(percent => Progress = percent);
        // Neither task is awaited, so the constructor returns before they finish; the settings
        // service serializes their access to the file.
        _ = ReopenLastFileAsync();
        _ = LoadCredentialsAsync();
    }

    private async Task LoadCredentialsAsync()
    {
        SavedCredentials = await _settingsService.GetSavedCredentialsListAsync();
        // Fills the form with the most recently saved entry; when nothing is saved, the fields
        // keep their values.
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
        // Looked up before saving so the status can tell a new pair, whose default result has a
        // null tenant, from an updated one.
        var existing = await _settingsService.GetCredentialsByTenantAndClientIdAsync(Tenant, ClientId);
        await _settingsService.SaveCredentialsAsync(new Credentials { Tenant = Tenant, ClientId = ClientId, Secret = Secret });
        Status = existing.Tenant == null ? "Credentials saved." : "Credentials updated.";
        SavedCredentials = await _settingsService.GetSavedCredentialsListAsync();
    }

    /// <summary>
    /// Picking an entry reloads its values from the settings file by id; an id that is no longer
    /// there yields default, which sets all three fields to null.
    /// </summary>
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
        // An empty or missing path, as on first run, skips reopening.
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
        // A cancelled picker gives no file, and a file with no local path gives null; both are
        // ignored.
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (path != null)
            await OpenFileAsync(path);
    }

    public async Task OpenFileAsync(string path)
    {
        // Folders load first, and only a readable file is added to App.PstFiles, selected and
        // remembered. Because _loadedPath is already set when SelectedFile changes,
        // OnSelectedFileChanged does not load the file a second time.
        if (!await LoadFoldersAsync(path))
            return;
        if (!App.PstFiles.Contains(path))
            App.PstFiles.Add(path);
        SelectedFile = path;
        await _settingsService.SaveLastOpenedFilePathAsync(path);
    }

    partial void OnSelectedFileChanged(string? value)
    {
        RefreshFailedCount();
        // A file selected without going through OpenFileAsync loads here; this call is not
        // awaited, so a failure shows only in Status.
        if (value != null && value != _loadedPath)
            _ = LoadFoldersAsync(value);
    }

    [RelayCommand]
    private Task MigrateAsync() => RunAsync("Migration", (graph, path, mailbox, tracker, token) =>
        graph.MigrateAsync(path, mailbox, tracker, _progressReporter, token));

    /// <summary>
    /// A retry reuses the last run's history only if that run was for the same file and mailbox;
    /// otherwise it starts from a new HistoryInfo with zero counts. Unlike migration, it gets no
    /// progress reporter.
    /// </summary>
    [RelayCommand]
    private Task RetryFailedAsync() => RunAsync("Retry", (graph, path, mailbox, tracker, token) =>
        graph.RetryFailedAsync(path, mailbox, _history is { } h && h.FilePath == path && h.Mailbox == mailbox ? h : new HistoryInfo(), tracker, token));

    private async Task RunAsync(string name, Func<GraphOfficeHelper, string, string, IncrementalHelper, CancellationToken, Task<HistoryInfo>> work)
    {
        // MailAddress.TryCreate rejects an empty or malformed target, so no run starts without a
        // usable address.
        if (SelectedFile == null || !MailAddress.TryCreate(TargetMailbox, out _) || string.IsNullOrWhiteSpace(Tenant)
            || string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(Secret))
        {
            Status = $"{name} needs an open file, a valid target mailbox address and the credentials.";
            return;
        }
        // The inputs are copied so that edits made during the run do not change its target.
        var (path, mailbox) = (SelectedFile, TargetMailbox);
        IsBusy = true;
        LogLines.Clear();
        _cancellation = new CancellationTokenSource();
        Status = $"{name}: {Path.GetFileName(path)} to {mailbox}...";
        try
        {
            // Log lines arrive from the worker thread, so Dispatcher.UIThread.Post adds them to
            // LogLines on the UI thread. The helper is disposed when the try block ends, whether
            // the run finishes, is cancelled or fails.
            using var graph = new GraphOfficeHelper(Tenant, ClientId, Secret, line => Dispatcher.UIThread.Post(() => LogLines.Add(line)));
            var history = _history = await Task.Run(() => work(graph, path, mailbox, new IncrementalHelper(path, mailbox), _cancellation.Token));
            Summary = $"{history.MigratedMessages} migrated, {history.SkippedMessages} skipped, {history.FailedMessages} failed of {history.TotalMessages} messages; " +
                $"{history.FailedAttachments} attachments failed.";
            Status = $"{name} finished.";
        }
        catch (OperationCanceledException)
        {
            // Cancellation is caught before the general handler, so it reports "cancelled" rather
            // than "failed".
            Status = $"{name} cancelled.";
        }
        catch (Exception ex)
        {
            Status = $"{name} failed: {ex.Message}";
        }
        finally
        {
            // Cleared on every outcome, and the failed-attachment count is read again from the
            // tracker.
            IsBusy = false;
            RefreshFailedCount();
        }
    }

    // The tracker of the open file and target mailbox keeps the failed attachments across restarts.
    private void RefreshFailedCount() => FailedCount = SelectedFile != null && MailAddress.TryCreate(TargetMailbox, out _)
        ? new IncrementalHelper(SelectedFile, TargetMailbox).GetFailedAttachments().Count : 0;

    partial void OnTargetMailboxChanged(string value) => RefreshFailedCount();

    /// <summary>
    /// Does nothing before the first run; after that it cancels the token of the most recent run.
    /// </summary>
    [RelayCommand]
    private void Cancel() => _cancellation?.Cancel();

    // A folder loads the view model of its group's kind; the first three groups are in the tabs' order,
    // and task and note folders are only listed.
    partial void OnSelectedNodeChanged(object? value)
    {
        if (value is not FolderInfo folder)
            return;
        // The index of the group that holds the folder: 0 Mail, 1 Calendar, 2 Contacts, 3 Tasks, 4
        // Notes, or -1 if none. For example, a Tasks folder gives 3, so nothing loads and the tab
        // stays as it was.
        var kind = FolderGroups.ToList().FindIndex(g => g.Folders.Contains(folder));
        if (kind == 0)
            Mail.LoadFolder(folder);
        else if (kind == 1)
            Calendar.LoadFolder(folder);
        else if (kind == 2)
            Contacts.LoadFolder(folder);
        else
            return;
        SelectedTab = kind;
    }

    private async Task<bool> LoadFoldersAsync(string path)
    {
        try
        {
            // The five queries run one after another, and the first opens the file in the data
            // service's cache. FolderGroups is replaced only when all of them succeed, so a
            // failure keeps the previous groups. The order must match the indices in
            // OnSelectedNodeChanged.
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
            // Returns false so that OpenFileAsync neither selects nor remembers the file.
            Status = $"Could not read {Path.GetFileName(path)} as a mailbox: {ex.Message}";
            return false;
        }
    }
}
