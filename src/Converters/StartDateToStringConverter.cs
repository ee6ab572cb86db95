/*
 * Shows a calendar item's start in the g date-time format; other values give empty text.
 */
using Aspose.Email.Mapi;

namespace JalviTix.Converters;

public class StartDateToStringConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MapiCalendar item ? item.StartDate.ToString("g", culture) : "";
}
