/*
 * Checks each value converter against fixed inputs, then checks the dark-theme HTML rewrite. The
 * theory sends a row down the multi-value path when the converter implements IMultiValueConverter,
 * casting the input to an object array. Other converters go through IValueConverter. The invariant
 * culture is always used, so sizes and month names don't follow the machine's settings.
 */
using System.Globalization;
using Aspose.Email.Mapi;
using Avalonia.Data.Converters;
using JalviTix.Converters;
using JalviTix.Helpers;

namespace OstMigrator.Tests;

public class HelperTests
{
    /// <summary>
    /// Only start and end are set, so a midnight-to-midnight pair counts as an all-day event and a
    /// half-day pair does not.
    /// </summary>
    private static MapiCalendar Item(string start, string end) => new() { StartDate = DateTime.Parse(start), EndDate = DateTime.Parse(end) };

    /// <summary>
    /// Zero-filled bytes of the given length, since only the length reaches the size text: 4 × 1024
    /// × 1024 bytes reads as 4.0 MB.
    /// </summary>
    private static MapiAttachment Attachment(int bytes) => new() { BinaryData = new byte[bytes] };

    /// <summary>
    /// Rows are converter, input, parameter, expected. 570.0 is 9 × 60 + 30 for the 09:30 input. An
    /// end three midnights later prints the day before it as the last day. A Sunday yields the
    /// Monday-to-Sunday week that ends on it.
    /// </summary>
    public static TheoryData<object, object?, object?, object?> ConverterCases => new()
    {
        { new EmailToInitialsConverter(), "jane.doe@example.com", null, "JD" },
        { new EmailToInitialsConverter(), "Jane", null, "J" },
        { new EmailToInitialsConverter(), "", null, "?" },
        { new MapiAttachmentToSizeConverter(), Attachment(512), null, "512 B" },
        { new MapiAttachmentToSizeConverter(), Attachment(4 * 1024 * 1024), null, "4.0 MB" },
        { new DateTimeToTimeOffsetConverter(), DateTime.Parse("2026-12-14 09:30"), null, 570.0 },
        { new ObjectToIsEventBoolConverter(), Item("2026-12-16", "2026-12-17"), null, true },
        { new ObjectToIsEventBoolConverter(), Item("2026-12-16", "2026-12-16 12:00"), null, false },
        { new EventDateToStringConverter(), Item("2026-12-16", "2026-12-17"), null, "16 Dec 2026" },
        { new EventDateToStringConverter(), Item("2026-12-16", "2026-12-19"), null, "16 Dec - 18 Dec 2026" },
        { new DayToWeekStringConverter(), DateTime.Parse("2026-12-20"), null, "14 Dec - 20 Dec 2026" },
        { new FailedButtonEnabledConverter(), new object?[] { 2, false }, null, true },
        { new FailedButtonEnabledConverter(), new object?[] { 2, true }, null, false },
        { new DateTimeToTimeRangeConverter(), new object?[] { DateTime.Parse("2026-12-14 09:00"), DateTime.Parse("2026-12-14 10:30") }, null, "09:00 - 10:30" },
    };

    [Theory]
    [MemberData(nameof(ConverterCases))]
    public void Converters_give_the_expected_value(object converter, object? value, object? parameter, object? expected)
    {
        var culture = CultureInfo.InvariantCulture;
        var result = converter is IMultiValueConverter multi
            ? multi.Convert((object?[])value!, typeof(object), parameter, culture)
            : ((IValueConverter)converter).Convert(value, typeof(object), parameter, culture);
        Assert.Equal(expected, result);
    }

    [Fact]
    public void Dark_theme_replaces_colours_wraps_the_body_and_injects_the_style()
    {
        // Background and text colours are replaced by the two arguments, while the border colour
        // is left alone. The result is wrapped in html, head and body with an !important style
        // block, and links get an inline colour. Empty input throws.
        var html = ThemeHelper.ConvertToDarkTheme(
            "<p style=\"background-color: #ffffff; border-color: #333333; color: #000000\">Hi <a href=\"x\">link</a></p>", "#1e1e1e", "#e0e0e0");

        Assert.StartsWith("<html><head>", html);
        Assert.Contains("<body><p style=\"background-color: #1e1e1e; border-color: #333333; color: #e0e0e0\">", html);
        Assert.Contains("background-color: #1e1e1e !important;", html);
        Assert.Contains("<a href=\"x\" style=\"color: #e0e0e0 !important;\">", html);
        Assert.Throws<ArgumentException>(() => ThemeHelper.ConvertToDarkTheme("", "#1e1e1e", "#e0e0e0"));
    }
}
