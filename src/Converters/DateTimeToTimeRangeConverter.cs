/*
 * Joins two DateTime values as short times, start - end, in the binding culture; any other input
 * gives empty text.
 */
using Avalonia.Data.Converters;

namespace JalviTix.Converters;

public class DateTimeToTimeRangeConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is DateTime start && values[1] is DateTime end
            ? $"{start.ToString("t", culture)} - {end.ToString("t", culture)}"
            : "";
}
