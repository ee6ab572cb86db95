/*
 * Half the width clamped to 300–600, so 1000 gives 500; non-doubles give 300.
 */
namespace JalviTix.Converters;

public class SearchFlyoutWidthConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double width ? Math.Clamp(width / 2, 300, 600) : 300.0;
}
