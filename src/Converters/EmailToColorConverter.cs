using Avalonia.Media;

namespace JalviTix.Converters;

public class EmailToColorConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var brushes = App.ColorDictionary?.Values.ToList();
        if (brushes == null || brushes.Count == 0) return Brushes.Gray;
        // A char sum, not GetHashCode, so an address keeps its colour from run to run.
        var sum = (value as string ?? "").ToLowerInvariant().Sum(c => (int)c);
        return brushes[sum % brushes.Count];
    }
}
