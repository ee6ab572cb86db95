/*
 * Shows the real main window headlessly, using the view model from the app's service provider. It
 * then opens a file through the view model and checks the folder groups, the shared App.PstFiles
 * list and the status text.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using JalviTix;
using JalviTix.ViewModels;
using JalviTix.Views;
using Microsoft.Extensions.DependencyInjection;

namespace OstMigrator.Tests;

public class MainWindowTests
{
    private static MainWindowViewModel ShowMainWindow()
    {
        var viewModel = App.ServiceProvider.GetRequiredService<MainWindowViewModel>();
        var window = new MainWindow { DataContext = viewModel };
        window.Show();
        Assert.Equal(Application.Current!.Name, window.Title);
        return viewModel;
    }

    [AvaloniaFact]
    public async Task Opening_the_sample_lists_its_folders_in_five_groups()
    {
        var viewModel = ShowMainWindow();
        await viewModel.OpenFileAsync(TestApp.Sample);

        // Each group is flattened to "Title: name count" text, so group order, folder order and
        // item counts are all checked at once.
        Assert.Equal(
            ["Mail: Inbox 3, Projects 1, Sent Items 1", "Calendar: Calendar 3", "Contacts: Contacts 2", "Tasks: Tasks 1", "Notes: Notes 1"],
            viewModel.FolderGroups.Select(g => $"{g.Title}: {string.Join(", ", g.Folders.Select(f => $"{f.DisplayName} {f.ContentCount}"))}"));
        Assert.Contains(TestApp.Sample, App.PstFiles);
        Assert.Equal(TestApp.Sample, viewModel.SelectedFile);
    }

    [AvaloniaFact]
    public async Task A_file_that_is_not_a_mailbox_gives_a_message_and_is_not_listed()
    {
        var viewModel = ShowMainWindow();
        // A fresh temp folder keeps the file name fixed, which the status prefix relies on. A
        // failed read must also leave the file out of App.PstFiles.
        var bad = Path.Combine(Directory.CreateTempSubdirectory().FullName, "bad.ost");
        File.WriteAllText(bad, "not a mailbox");

        await viewModel.OpenFileAsync(bad);

        Assert.StartsWith("Could not read bad.ost", viewModel.Status);
        Assert.DoesNotContain(bad, App.PstFiles);
    }
}
