/*
 * True gives the SystemAccentColor brush, or DodgerBlue when none is available; anything else
 * gives Transparent.
 */
using Avalonia.Media;

namespace JalviTix.Converters;

public class BoolToAccentColorConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Accent("SystemAccentColor", Brushes.DodgerBlue) : Brushes.Transparent;
}
