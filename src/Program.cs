/*
 * Entry point that configures Avalonia with App, platform detection, the Inter font and trace
 * logging, then runs a classic desktop lifetime.
 */
using Avalonia;
using System;
using Avalonia.Controls.ApplicationLifetimes;

namespace JalviTix;

internal sealed class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
