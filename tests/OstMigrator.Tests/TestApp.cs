using Avalonia;
using Avalonia.Headless;
using JalviTix;
using OstMigrator.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace OstMigrator.Tests;

public static class TestApp
{
    public static string Sample => Path.Combine(AppContext.BaseDirectory, "sample.ost");

    public static AppBuilder BuildAvaloniaApp()
    {
        // Settings and migration state go to a fresh folder, not the user's.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
