/*
 * Turns a time of day into an offset: hours times the parameter, default 60, so 09:30 gives 570.
 */
namespace JalviTix.Converters;

public class DateTimeToTimeOffsetConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime time
        ? time.TimeOfDay.TotalHours * (parameter == null ? 60 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture))
        : 0.0;
}
