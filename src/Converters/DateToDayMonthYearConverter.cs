/*
 * Formats a date as day, abbreviated month and four-digit year; non-dates give empty text.
 */
namespace JalviTix.Converters;

public class DateToDayMonthYearConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? date.ToString("d MMM yyyy", culture) : "";
}
