using JalviTix.Models;
using JalviTix.Services;
using JalviTix.ViewModels;

namespace OstMigrator.Tests;

public class SettingsServiceTests
{
    [Fact]
    public async Task The_last_path_survives_a_reload_and_a_saved_pair_keeps_its_id()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.json");
        var settings = new SettingsService(path);
        await settings.SaveLastOpenedFilePathAsync("/mail/a.ost");
        var id = await settings.SaveCredentialsAsync(new Credentials { Tenant = "t1", ClientId = "c1", Secret = "s1" });

        var reloaded = new SettingsService(path);
        Assert.Equal("/mail/a.ost", await reloaded.GetLastOpenedFilePathAsync());
        Assert.Equal(id, await reloaded.SaveCredentialsAsync(new Credentials { Tenant = "t1", ClientId = "c1", Secret = "new" }));
        Assert.Equal(("t1", "c1", "new"), await reloaded.GetCredentialsByIdAsync(id));
        await reloaded.DeleteCredentialsAsync(id);
        Assert.Equal(default, await reloaded.GetCredentialsByTenantAndClientIdAsync("t1", "c1"));
    }

    private static async Task Until(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++)
            await Task.Delay(10);
    }

    [Fact]
    public async Task The_credentials_form_refuses_an_empty_field_and_saves_picks_and_deletes()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.json");
        MainWindowViewModel Start() => new(new OSTDataService(), new SettingsService(path), new(), new(), new());
        var viewModel = Start();

        (viewModel.Tenant, viewModel.ClientId, viewModel.Secret) = ("t1", " ", "s1");
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        Assert.Equal("Tenant id, client id and client secret are all needed.", viewModel.Status);
        Assert.False(File.Exists(path));

        viewModel.ClientId = "c1";
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        (viewModel.Tenant, viewModel.ClientId, viewModel.Secret) = ("t2", "c2", "s2");
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        Assert.Equal("Credentials saved.", viewModel.Status);
        await viewModel.SaveCredentialsCommand.ExecuteAsync(null);
        Assert.Equal("Credentials updated.", viewModel.Status);
        Assert.Equal(["t1", "t2"], viewModel.SavedCredentials.Select(c => c.Tenant));

        viewModel.SelectedCredentials = viewModel.SavedCredentials[0];
        await Until(() => viewModel.Tenant == "t1");
        Assert.Equal(("t1", "c1", "s1"), (viewModel.Tenant, viewModel.ClientId, viewModel.Secret));
        await viewModel.DeleteCredentialsCommand.ExecuteAsync(null);
        Assert.Equal(["t2"], viewModel.SavedCredentials.Select(c => c.Tenant));

        var restarted = Start();
        await Until(() => restarted.Tenant == "t2");
        Assert.Equal(("t2", "c2", "s2"), (restarted.Tenant, restarted.ClientId, restarted.Secret));
    }
}
