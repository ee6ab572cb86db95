/*
 * Rounds a number to int and converts back to double; null gives 0 both ways.
 */
namespace JalviTix.Converters;

public class DoubleToIntConverter : OneWayConverter
{
    /// <summary>
    /// Math.Round rounds halves to even, so 2.5 gives 2.
    /// </summary>
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value == null ? 0 : (int)Math.Round(System.Convert.ToDouble(value, culture));

    public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value == null ? 0.0 : System.Convert.ToDouble(value, culture);
}
