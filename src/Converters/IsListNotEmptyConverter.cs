/*
 * True only for a sequence that yields at least one item; null gives false.
 */
namespace JalviTix.Converters;

public class IsListNotEmptyConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is System.Collections.IEnumerable items && items.GetEnumerator().MoveNext();
}
