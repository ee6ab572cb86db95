/*
 * Shows one date for a single-day calendar item, else its start day and month through its last
 * date with year.
 */
using Aspose.Email.Mapi;

namespace JalviTix.Converters;

public class EventDateToStringConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not MapiCalendar item) return "";
        // An all-day event ends at the midnight after its last day.
        var last = item.EndDate > item.StartDate ? item.EndDate.AddTicks(-1).Date : item.StartDate.Date;
        // With an end of day 5 at 00:00, last is day 4, so the span stops there.
        return last == item.StartDate.Date
            ? item.StartDate.ToString("d MMM yyyy", culture)
            : $"{item.StartDate.ToString("d MMM", culture)} - {last.ToString("d MMM yyyy", culture)}";
    }
}
