/*
 * Loads an icon named after a file's extension from the app's icon assets, falling back to the
 * generic file icon when that lookup throws FileNotFoundException.
 */
using Avalonia.Media.Imaging;
using JalviTix.Helpers;

namespace JalviTix.Converters;

public class FileNameToIconConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A name such as report.PDF gives pdf.
        var extension = Path.GetExtension(value as string ?? "").TrimStart('.').ToLowerInvariant();
        try
        {
            return new Bitmap(ResourceHelper.GetAssetStream($"avares://OstMigrator/Assets/Icons/{extension}.png"));
        }
        catch (FileNotFoundException)
        {
            return new Bitmap(ResourceHelper.GetAssetStream("avares://OstMigrator/Assets/Icons/file.png"));
        }
    }
}
