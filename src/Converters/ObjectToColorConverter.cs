/*
 * Gives all-day calendar items, as CalendarViewModel.IsAllDay judges them, the Light2 accent and
 * everything else the base accent, with SteelBlue as fallback.
 */
using Aspose.Email.Mapi;
using Avalonia.Media;
using JalviTix.ViewModels;

namespace JalviTix.Converters;

public class ObjectToColorConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MapiCalendar item && CalendarViewModel.IsAllDay(item)
        ? Accent("SystemAccentColorLight2", Brushes.SteelBlue)
        : Accent("SystemAccentColor", Brushes.SteelBlue);
}
