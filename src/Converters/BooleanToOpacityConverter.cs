/*
 * True gives opacity 1.0; any other value dims to 0.5.
 */
namespace JalviTix.Converters;

public class BooleanToOpacityConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 1.0 : 0.5;
}
