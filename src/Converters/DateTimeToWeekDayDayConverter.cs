/*
 * Formats a date as abbreviated weekday and day of month; non-dates become empty text.
 */
namespace JalviTix.Converters;

public class DateTimeToWeekDayDayConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.ToString("ddd d", culture) : "";
}
