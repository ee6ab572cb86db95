/*
 * Labels .ost and .pst paths in any letter case; another extension comes back lowercased, so a.MSG
 * gives .msg, and none gives empty text.
 */
namespace JalviTix.Converters;

public class MailboxTypeToStringConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Path.GetExtension(value as string ?? "").ToLowerInvariant() switch
        {
            ".ost" => "Offline mailbox (OST)",
            ".pst" => "Personal folders (PST)",
            var extension => extension
        };
}
