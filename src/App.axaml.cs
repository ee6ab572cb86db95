/*
 * Sets up the Avalonia application by loading XAML markup, building a dependency-injection
 * container of view models and services, and creating the main window bound to a resolved view
 * model for desktop or single-view lifetimes. It then loads a system color map. Static properties
 * share the provider, top level, colors and flags; they keep their null-forgiving defaults until
 * OnFrameworkInitializationCompleted assigns them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using JalviTix.Helpers;
using JalviTix.ViewModels;
using JalviTix.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace JalviTix;

public partial class App : Application
{
    public static TopLevel TopLevel { get; private set; } = null!;
    public static ServiceProvider ServiceProvider { get; private set; } = null!;
    public static ObservableCollection<string> PstFiles = new();
    public static Dictionary<string, SolidColorBrush> ColorDictionary { get; private set; } = null!;
    public static bool IsDemo { get; set; } = false;
    public static bool IsPersonalLicense { get; set; } = false;
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void RegisterServices()
    {
        base.RegisterServices();
    }

    public override async void OnFrameworkInitializationCompleted()
    {
        Name = "NordeLix OST to Office 365 Migration Tool";

        // Register services and view models
        var services = new ServiceCollection();
        // Transient registrations yield a new view model on each resolve, while the singletons
        // below share one instance per container.
        services.AddTransient<MainWindowViewModel>();
        services.AddTransient<MailViewModel>();
        services.AddTransient<CalendarViewModel>();
        services.AddTransient<ContactViewModel>();
        services.AddSingleton<Services.IOSTDataService, Services.OSTDataService>();
        services.AddSingleton<Services.ISettingsService, Services.SettingsService>();
        // Register singleton PlaywrightPdfService
        services.AddSingleton<Services.PlaywrightPdfService>();

        ServiceProvider = services.BuildServiceProvider();

        var viewModel = ServiceProvider.GetRequiredService<MainWindowViewModel>();

        // Only these two lifetime kinds assign TopLevel; under any other lifetime it stays null.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = viewModel };
            TopLevel = TopLevel.GetTopLevel(desktop.MainWindow);
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
        {
            singleViewPlatform.MainView = new MainWindow { DataContext = viewModel };
            TopLevel = TopLevel.GetTopLevel(singleViewPlatform.MainView);
        }

        // This is awaited after the window is assigned, so the window can exist before
        // ColorDictionary is filled, and base runs only after this await finishes.
        ColorDictionary = await ColorHelper.GetSystemColorsAsync();

        base.OnFrameworkInitializationCompleted();
    }
}
