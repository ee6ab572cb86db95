/*
 * Code-behind of the main window, which sets the window title to the application's name.
 */
using Avalonia;
using Avalonia.Controls;

namespace JalviTix.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Title = Application.Current?.Name;
    }
}
