using JalviTix.Models;
using JalviTix.Services;

namespace OstMigrator.Tests;

public class SettingsServiceTests
{
    [Fact]
    public async Task Settings_survive_a_reload_and_a_saved_pair_is_updated()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.json");
        var settings = new SettingsService(path);
        await settings.SaveLastOpenedFilePathAsync("/mail/a.ost");
        var first = await settings.SaveCredentialsAsync(new Credentials { Tenant = "t1", ClientId = "c1", Secret = "s1" });
        var second = await settings.SaveCredentialsAsync(new Credentials { Tenant = "t2", ClientId = "c2", Secret = "s2" });

        var reloaded = new SettingsService(path);
        Assert.Equal("/mail/a.ost", await reloaded.GetLastOpenedFilePathAsync());
        Assert.Equal(first, await reloaded.SaveCredentialsAsync(new Credentials { Tenant = "t1", ClientId = "c1", Secret = "new" }));
        Assert.Equal(("t1", "c1", "new"), await reloaded.GetCredentialsByIdAsync(first));
        Assert.Equal(("t2", "c2"), await reloaded.GetCredentialsByTenantAndClientIdAsync("t2", "c2"));
        Assert.Equal(first, (await reloaded.GetSavedCredentialsAsync()).Id);

        await reloaded.DeleteCredentialsAsync(first);
        Assert.Equal([second], (await reloaded.GetSavedCredentialsListAsync()).Select(c => c.Id));
        Assert.Equal(default, await reloaded.GetCredentialsByTenantAndClientIdAsync("t1", "c1"));
    }
}
