/*
 * Shows a calendar item's subject, or (No Subject) when it is empty, null, or not a calendar item.
 */
using Aspose.Email.Mapi;

namespace JalviTix.Converters;

public class ObjectToSubjectConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MapiCalendar { Subject: { Length: > 0 } subject } ? subject : "(No Subject)";
}
