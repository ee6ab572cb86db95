/*
 * Builds day and week views of the appointments in one calendar folder. LoadFolder keeps the
 * folder's calendar items sorted by start time and refreshes the views. Each later change of
 * SelectedDate, made by the Previous, Next or Today command or set directly, rebuilds Day and the
 * seven WeekDays. Each day splits its items into all-day events and timed appointments.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace JalviTix.ViewModels;

public record CalendarDay(DateTime Date, IReadOnlyList<MapiCalendar> Events, IReadOnlyList<MapiCalendar> Appointments);

public partial class CalendarViewModel : ViewModelBase
{
    private List<MapiCalendar> _items = [];

    [ObservableProperty] private DateTime _selectedDate = DateTime.Today;
    [ObservableProperty] private bool _isWeekView;
    [ObservableProperty] private CalendarDay _day = new(DateTime.Today, [], []);
    [ObservableProperty] private IReadOnlyList<CalendarDay> _weekDays = [];

    /// <summary>
    /// Gives twenty-four labels, "00:00" through "23:00".
    /// </summary>
    public static IReadOnlyList<string> Hours { get; } = Enumerable.Range(0, 24).Select(h => $"{h:00}:00").ToList();

    // All-day: starts at midnight and lasts whole days.
    public static bool IsAllDay(MapiCalendar item) =>
        item.StartDate.TimeOfDay == TimeSpan.Zero && item.EndDate > item.StartDate && (item.EndDate - item.StartDate).Ticks % TimeSpan.TicksPerDay == 0;

    /// <summary>
    /// Goes back to Monday: for Sunday (0), (0+6)%7 gives 6 days back; for Wednesday (3), it gives
    /// 2.
    /// </summary>
    public static DateTime StartOfWeek(DateTime date) => date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

    public void LoadFolder(FolderInfo folder)
    {
        _items = folder.EnumerateMapiMessages().Select(m => m.ToMapiMessageItem()).OfType<MapiCalendar>()
            .OrderBy(i => i.StartDate).ToList();
        Refresh();
    }

    partial void OnSelectedDateChanged(DateTime value) => Refresh();

    [RelayCommand]
    private void Previous() => SelectedDate = SelectedDate.AddDays(IsWeekView ? -7 : -1);

    [RelayCommand]
    private void Next() => SelectedDate = SelectedDate.AddDays(IsWeekView ? 7 : 1);

    [RelayCommand]
    private void Today() => SelectedDate = DateTime.Today;

    private CalendarDay DayOf(DateTime date)
    {
        // An item shows on a day if it starts before the next midnight and either ends after this
        // midnight or starts on this day. So a zero-length item at 00:00 shows, but an item from
        // the day before that ends exactly at this midnight does not.
        var items = _items.Where(i => i.StartDate < date.AddDays(1) && (i.EndDate > date || i.StartDate >= date)).ToList();
        return new CalendarDay(date, items.Where(IsAllDay).ToList(), items.Where(i => !IsAllDay(i)).ToList());
    }

    private void Refresh()
    {
        // Only the date part is used, so the time in SelectedDate does not shift the window.
        Day = DayOf(SelectedDate.Date);
        var monday = StartOfWeek(SelectedDate);
        WeekDays = Enumerable.Range(0, 7).Select(i => DayOf(monday.AddDays(i))).ToList();
    }
}
