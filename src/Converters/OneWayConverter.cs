using Avalonia.Data.Converters;
using Avalonia.Media;

namespace JalviTix.Converters;

// The base of the one-way converters: ConvertBack is not supported.
public abstract class OneWayConverter : IValueConverter
{
    public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

    public virtual object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    // App.ColorDictionary stays null until the theme colours are read.
    protected static IBrush Accent(string key, IBrush fallback) =>
        App.ColorDictionary?.GetValueOrDefault(key) ?? fallback;
}
