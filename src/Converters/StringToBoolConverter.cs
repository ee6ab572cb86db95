/*
 * True for a string with at least one non-whitespace character.
 */
namespace JalviTix.Converters;

public class StringToBoolConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value as string);
}
