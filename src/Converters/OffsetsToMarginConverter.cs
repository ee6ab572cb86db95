using Avalonia.Data.Converters;
using Avalonia;

namespace JalviTix.Converters;

public class OffsetsToMarginConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is double left && values[1] is double top ? new Thickness(left, top, 0, 0) : new Thickness();
}
