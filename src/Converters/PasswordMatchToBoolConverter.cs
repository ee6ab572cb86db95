/*
 * True when the first value is a non-empty string equal, case-sensitively, to the second; anything
 * else is false.
 */
using Avalonia.Data.Converters;

namespace JalviTix.Converters;

public class PasswordMatchToBoolConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is string { Length: > 0 } first && first == values[1] as string;
}
