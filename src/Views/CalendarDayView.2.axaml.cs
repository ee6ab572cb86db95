using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace JalviTix.Views;

public partial class CalendarDayView : UserControl
{
    /// <summary>
    /// FuncTemplate builds a new Canvas on each call, so every items host gets its own panel.
    /// </summary>
    private static readonly ITemplate<Panel?> ItemsCanvasTemplate = new FuncTemplate<Panel?>(() => new Canvas
    {
        HorizontalAlignment = HorizontalAlignment.Stretch
    });

    public CalendarDayView()
    {
        // Loads the paired XAML markup.
        AvaloniaXamlLoader.Load(this);
    }
}
