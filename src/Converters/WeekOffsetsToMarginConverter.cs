/*
 * Places a day column: left is day index times column width, top passes through, so 2, 100, 30
 * gives 200,30,0,0.
 */
using Avalonia.Data.Converters;
using Avalonia;

namespace JalviTix.Converters;

public class WeekOffsetsToMarginConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 3 && values[0] is int day && values[1] is double width && values[2] is double top
            ? new Thickness(day * width, top, 0, 0)
            : new Thickness();
}
