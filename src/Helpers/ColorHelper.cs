using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;

namespace JalviTix.Helpers;

public static class ColorHelper
{
    private static readonly string[] Keys =
    [
        "SystemAccentColor", "SystemAccentColorDark1", "SystemAccentColorDark2", "SystemAccentColorDark3",
        "SystemAccentColorLight1", "SystemAccentColorLight2", "SystemAccentColorLight3"
    ];

    public static async Task<Dictionary<string, SolidColorBrush>> GetSystemColorsAsync() =>
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var app = Application.Current!;
            var colors = new Dictionary<string, SolidColorBrush>();
            foreach (var key in Keys)
            {
                if (app.TryGetResource(key, app.ActualThemeVariant, out var value) && value is Color color)
                    colors[key] = new SolidColorBrush(color);
            }
            return colors;
        });
}
