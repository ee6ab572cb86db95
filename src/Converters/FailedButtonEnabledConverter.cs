/*
 * Enables the button only for an int above zero paired with a second value that is exactly false.
 */
using Avalonia.Data.Converters;

namespace JalviTix.Converters;

public class FailedButtonEnabledConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is int failed && failed > 0 && values[1] is false;
}
