/*
 * Returns non-empty HTML unchanged in the light theme and through ThemeHelper.ConvertToDarkTheme
 * with two colours in the dark one; other values give empty text.
 */
using Avalonia;
using Avalonia.Styling;
using JalviTix.Helpers;

namespace JalviTix.Converters;

public class MailBodyThemeConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string { Length: > 0 } html) return "";
        return Application.Current?.ActualThemeVariant == ThemeVariant.Dark
            ? ThemeHelper.ConvertToDarkTheme(html, "#1e1e1e", "#e0e0e0")
            : html;
    }
}
