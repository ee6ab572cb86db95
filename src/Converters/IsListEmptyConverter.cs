/*
 * True for null, non-sequences and empty sequences; only the first item is ever read.
 */
namespace JalviTix.Converters;

public class IsListEmptyConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not System.Collections.IEnumerable items || !items.GetEnumerator().MoveNext();
}
