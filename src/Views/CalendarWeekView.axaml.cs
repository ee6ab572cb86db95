/*
 * Code-behind for a calendar week view: the constructor loads the markup, and two pointer-press
 * handlers open the flyout attached to the pressed control.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace JalviTix.Views
{
    public partial class CalendarWeekView : UserControl
    {
        public CalendarWeekView()
        {
            InitializeComponent();
        }

        private void Event_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Senders that are not controls are ignored, because ShowAttachedFlyout needs a
            // Control.
            if (sender is Control c)
            {
                // Show the attached context-menu (flyout)
                Avalonia.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(c);
            }
        }

        /// <summary>
        /// Behaves like Event_PointerPressed; neither handler marks e handled, so the press keeps
        /// routing.
        /// </summary>
        private void Appointment_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is Control c)
            {
                // Show the attached context-menu (flyout)
                Avalonia.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(c);
            }
        }

       
    }
}
