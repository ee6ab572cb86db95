/*
 * One day's share of a week width, floored at the parameter or 40: width 700 at 50 gives 50, at 20
 * gives 40.
 */
using Avalonia.Data.Converters;

namespace JalviTix.Converters;

public class WeekDayPercentageToMinWidthConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        Math.Max(values.Count == 2 && values[0] is double percent && values[1] is double width ? width / 7 * percent / 100 : 0,
            parameter == null ? 40 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
}
