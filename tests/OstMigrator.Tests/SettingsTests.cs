/*
 * Drives credential saving against a settings file in a temp folder, building view models by hand
 * rather than from the service provider. Until polls a condition every 10 ms at most 200 times,
 * about two seconds. On timeout it returns quietly, leaving the following assertion to report it.
 * The restart builds a second view model on the same file.
 */
using Avalonia.Headless.XUnit;
using JalviTix.Services;
using JalviTix.ViewModels;

namespace OstMigrator.Tests;

public class SettingsTests
{
    private static async Task Until(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++)
            await Task.Delay(10);
    }

    [AvaloniaFact]
    public async Task Credentials_are_refused_when_a_field_is_empty_then_saved_picked_and_deleted_and_a_restart_restores_them()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.json");
        MainWindowViewModel Start() => new(new OSTDataService(), new SettingsService(path), new(), new(), new());
        var viewModel = Start();
        await viewModel.OpenFileAsync(TestApp.Sample);

        (viewModel.Tenant, viewModel.ClientId, viewModel.Secret) = ("t1", " ", "s1");
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        Assert.Equal("Tenant id, client id and client secret are all needed.", viewModel.Status);
        Assert.Empty(await new SettingsService(path).GetSavedCredentialsListAsync());

        viewModel.ClientId = "c1";
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        (viewModel.Tenant, viewModel.ClientId, viewModel.Secret) = ("t2", "c2", "s2");
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        Assert.Equal("Credentials saved.", viewModel.Status);
        // Saving the same tenant and client again updates the entry rather than adding one, so the
        // list keeps two.
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        Assert.Equal("Credentials updated.", viewModel.Status);
        Assert.Equal(["t1", "t2"], viewModel.SavedCredentials.Select(c => c.Tenant));

        // Picking saved credentials fills the fields asynchronously, hence the wait.
        viewModel.SelectedCredentials = viewModel.SavedCredentials[0];
        await Until(() => viewModel.Tenant == "t1");
        Assert.Equal(("t1", "c1", "s1"), (viewModel.Tenant, viewModel.ClientId, viewModel.Secret));
        await viewModel.DeleteCredentialsCommand.ExecuteAsync(null);
        Assert.Equal(["t2"], viewModel.SavedCredentials.Select(c => c.Tenant));

        var restarted = Start();
        // The restarted view model restores both the remaining credentials and the last opened
        // file, so the wait covers both.
        await Until(() => restarted.Tenant == "t2" && restarted.SelectedFile != null);
        Assert.Equal(("t2", "c2", "s2", TestApp.Sample), (restarted.Tenant, restarted.ClientId, restarted.Secret, restarted.SelectedFile));
    }
}
