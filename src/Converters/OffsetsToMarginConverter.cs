/*
 * Turns two convertible numbers into a left and top margin using invariant culture, so 120 and 45
 * give 120,45,0,0; otherwise a zero margin.
 */
using Avalonia.Data.Converters;
using Avalonia;

namespace JalviTix.Converters;

public class OffsetsToMarginConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is IConvertible left && values[1] is IConvertible top
            ? new Thickness(left.ToDouble(CultureInfo.InvariantCulture), top.ToDouble(CultureInfo.InvariantCulture), 0, 0)
            : new Thickness();
}
