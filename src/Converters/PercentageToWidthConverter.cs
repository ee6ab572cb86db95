/*
 * Gives width times percent over 100, so 25 of 800 is 200; non-double inputs give 0.
 */
using Avalonia.Data.Converters;

namespace JalviTix.Converters;

public class PercentageToWidthConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is double percent && values[1] is double width ? width * percent / 100 : 0.0;
}
