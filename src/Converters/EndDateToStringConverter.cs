/*
 * Shows a calendar item's end in the g date-time format; other values give empty text.
 */
using Aspose.Email.Mapi;

namespace JalviTix.Converters;

public class EndDateToStringConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MapiCalendar item ? item.EndDate.ToString("g", culture) : "";
}
