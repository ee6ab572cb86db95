/*
 * Builds up to two initials from the part before @, split on spaces, dots, underscores and
 * hyphens: first.last@host gives FL, no words give ?.
 */
namespace JalviTix.Converters;

public class EmailToInitialsConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = (value as string ?? "").Split('@')[0];
        var words = text.Split([' ', '.', '_', '-'], StringSplitOptions.RemoveEmptyEntries);
        return words.Length == 0 ? "?" : string.Concat(words.Take(2).Select(w => char.ToUpper(w[0], culture)));
    }
}
