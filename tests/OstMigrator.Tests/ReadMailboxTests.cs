/*
 * Opens the bundled sample through the view model and selects a folder node by group title and
 * folder name. It then checks the view model for that folder kind: the mail list, the calendar's
 * day and week, or the contact list. Selecting a node also sets SelectedTab.
 */
using Avalonia.Headless.XUnit;
using JalviTix;
using JalviTix.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace OstMigrator.Tests;

public class ReadMailboxTests
{
    private static async Task<MainWindowViewModel> SelectAsync(string group, string folder)
    {
        var viewModel = App.ServiceProvider.GetRequiredService<MainWindowViewModel>();
        await viewModel.OpenFileAsync(TestApp.Sample);
        // Single throws when the group or folder is missing or appears twice.
        viewModel.SelectedNode = viewModel.FolderGroups.Single(g => g.Title == group).Folders.Single(f => f.DisplayName == folder);
        return viewModel;
    }

    [AvaloniaFact]
    public async Task Selecting_the_inbox_lists_its_messages_with_the_attachment()
    {
        var viewModel = await SelectAsync("Mail", "Inbox");

        Assert.Equal(0, viewModel.SelectedTab);
        Assert.Equal(["Quarterly report", "Lunch on Friday?", "Welcome"], viewModel.Mail.Messages.Select(m => m.Subject));
        // Selecting the folder already leaves a message selected, and its one attachment is 160
        // bytes.
        var attachment = Assert.Single(viewModel.Mail.SelectedMessage!.Attachments);
        Assert.Equal(("report.txt", 160), (attachment.DisplayName, attachment.BinaryData.Length));
    }

    [AvaloniaFact]
    public async Task The_calendar_keeps_all_day_events_apart_and_fills_the_week()
    {
        var calendar = (await SelectAsync("Calendar", "Calendar")).Calendar;
        // Setting the date rebuilds Day and WeekDays. The all-day item goes to Events, not
        // Appointments, and the week starts on the Monday before this Wednesday.
        calendar.SelectedDate = new DateTime(2026, 12, 16);

        Assert.Equal(["Company holiday"], calendar.Day.Events.Select(i => i.Subject));
        Assert.Empty(calendar.Day.Appointments);
        Assert.Equal(new DateTime(2026, 12, 14), calendar.WeekDays[0].Date);
        // One string per weekday, with events before appointments, comma-joined, and empty for a
        // day with nothing.
        Assert.Equal(
            ["Team meeting", "", "Company holiday", "", "Lunch with Sam", "", ""],
            calendar.WeekDays.Select(d => string.Join(",", d.Events.Concat(d.Appointments).Select(i => i.Subject))));
    }

    [AvaloniaFact]
    public async Task Selecting_contacts_lists_them_with_their_details()
    {
        var viewModel = await SelectAsync("Contacts", "Contacts");

        Assert.Equal(2, viewModel.SelectedTab);
        Assert.Equal(
            ["Jane Doe jane.doe@example.com +1 555 0101", "Sam Lee sam.lee@example.com +1 555 0102"],
            viewModel.Contacts.Contacts.Select(c => $"{c.NameInfo.DisplayName} {c.ElectronicAddresses.Email1.EmailAddress} {c.Telephones.MobileTelephoneNumber}"));
    }
}
