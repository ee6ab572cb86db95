/*
 * True becomes a bold font weight; false, null and every other value become normal.
 */
using Avalonia.Media;

namespace JalviTix.Converters;

public class BoolToFontWeightConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? FontWeight.Bold : FontWeight.Normal;
}
