/*
 * True shifts by the parameter read as an invariant-culture number; any other value gives 0.
 */
namespace JalviTix.Converters;

public class BooleanToTranslateXConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture) : 0.0;
}
