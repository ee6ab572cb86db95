/*
 * True for a calendar item CalendarViewModel.IsAllDay rejects; all-day items and non-calendar
 * values give false.
 */
using Aspose.Email.Mapi;
using JalviTix.ViewModels;

namespace JalviTix.Converters;

public class ObjectToIsAppointmentConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MapiCalendar item && !CalendarViewModel.IsAllDay(item);
}
