/*
 * Shows the week of a date, from CalendarViewModel.StartOfWeek's result to six days later, year
 * only on the end; non-dates give empty text.
 */
using JalviTix.ViewModels;

namespace JalviTix.Converters;

public class DayToWeekStringConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not DateTime date) return "";
        var monday = CalendarViewModel.StartOfWeek(date);
        return $"{monday.ToString("d MMM", culture)} - {monday.AddDays(6).ToString("d MMM yyyy", culture)}";
    }
}
