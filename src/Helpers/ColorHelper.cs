/*
 * Reads the SystemAccentColor resource and its six Dark and Light variants for the current theme
 * on the UI thread, keyed by resource name as solid brushes; keys that are missing or not a Color
 * are left out.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;

namespace JalviTix.Helpers;

public static class ColorHelper
{
    private static readonly string[] Suffixes = ["", "Dark1", "Dark2", "Dark3", "Light1", "Light2", "Light3"];

    public static async Task<Dictionary<string, SolidColorBrush>> GetSystemColorsAsync() =>
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var app = Application.Current!;
            var colors = new Dictionary<string, SolidColorBrush>();
            foreach (var key in Suffixes.Select(s => "SystemAccentColor" + s))
            {
                if (app.TryGetResource(key, app.ActualThemeVariant, out var value) && value is Color color)
                    colors[key] = new SolidColorBrush(color);
            }
            return colors;
        });
}
