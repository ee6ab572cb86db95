/*
 * True for a non-null value whose number, in the binding culture, is above zero.
 */
namespace JalviTix.Converters;

public class GreaterThanZeroToBoolConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value != null && System.Convert.ToDouble(value, culture) > 0;
}
