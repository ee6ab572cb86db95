using Aspose.Email.Mapi;

namespace JalviTix.ViewModels;

public partial class CalendarViewModel : ViewModelBase
{
    // All-day: starts at midnight and lasts whole days.
    public static bool IsAllDay(MapiCalendar item) =>
        item.StartDate.TimeOfDay == TimeSpan.Zero && item.EndDate > item.StartDate && (item.EndDate - item.StartDate).Ticks % TimeSpan.TicksPerDay == 0;

    public static DateTime StartOfWeek(DateTime date) => date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
}
