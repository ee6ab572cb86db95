/*
 * True when value and parameter read as the same text ignoring case; two nulls also match.
 */
namespace JalviTix.Converters;

public class StatusToBooleanConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        string.Equals(value?.ToString(), parameter?.ToString(), StringComparison.OrdinalIgnoreCase);
}
