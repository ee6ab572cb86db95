/*
 * Builds a brush from a colour pair: true parses the part before the bar, anything else the part
 * after.
 */
using Avalonia.Media;

namespace JalviTix.Converters;

public class BooleanToColorConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The parameter is "TrueColor|FalseColor".
        var colors = (parameter as string ?? "Green|Gray").Split('|');
        return Brush.Parse(value is true ? colors[0] : colors[1]);
    }
}
