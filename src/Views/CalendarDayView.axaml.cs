/*
 * Code-behind for a calendar day view that lays appointments out on a Canvas and opens the
 * attached flyout of whichever appointment or event control is pressed.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace JalviTix.Views;

public partial class CalendarDayView : UserControl
{
    /// <summary>
    /// A Canvas places each child at its own coordinates instead of stacking items in sequence.
    /// </summary>
    private static readonly ITemplate<Panel?> ItemsCanvasTemplate = new FuncTemplate<Panel?>(() => new Canvas
    {
        HorizontalAlignment = HorizontalAlignment.Stretch
    });

    public CalendarDayView()
    {
        InitializeComponent();
        // This must run after InitializeComponent, which creates AppointmentsControl from the
        // XAML.
        AppointmentsControl.ItemsPanel = ItemsCanvasTemplate;
    }

    private void Appointment_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Senders that are not Controls are ignored.
        if (sender is Control control)
            FlyoutBase.ShowAttachedFlyout(control);
    }

    private void Event_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Control control)
            FlyoutBase.ShowAttachedFlyout(control);
    }
}
