/*
 * Formats any IFormattable with the parameter's format, or g; other values become empty text.
 */
namespace JalviTix.Converters;

public class DateTimeToStringConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is IFormattable date ? date.ToString(parameter as string ?? "g", culture) : "";
}
