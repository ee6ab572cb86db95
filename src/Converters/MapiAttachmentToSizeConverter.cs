/*
 * Shows an attachment's byte size as B below 1024, KB below 1 MiB, else MB: 1536 bytes give 1.5
 * KB, non-attachments 0 B.
 */
using Aspose.Email.Mapi;

namespace JalviTix.Converters;

public class MapiAttachmentToSizeConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        long bytes = (value as MapiAttachment)?.BinaryData.Length ?? 0;
        return bytes < 1024 ? $"{bytes} B"
            : bytes < 1024 * 1024 ? (bytes / 1024.0).ToString("0.0 KB", culture)
            : (bytes / 1024.0 / 1024.0).ToString("0.0 MB", culture);
    }
}
