/*
 * Labels a date with its ISO 8601 week number, as Week N; non-dates give empty text.
 */
namespace JalviTix.Converters;

public class DateToWeekNumberConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime date ? $"Week {ISOWeek.GetWeekOfYear(date)}" : "";
}
