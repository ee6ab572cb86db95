/*
 * Read items (true) show gray; others show the accent brush, or black when it is unavailable.
 */
using Avalonia.Media;

namespace JalviTix.Converters;

public class IsReadToForegroundConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Brushes.Gray : Accent("SystemAccentColor", Brushes.Black);
}
