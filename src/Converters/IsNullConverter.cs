/*
 * True only when the value is null.
 */
namespace JalviTix.Converters;

public class IsNullConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value == null;
}
