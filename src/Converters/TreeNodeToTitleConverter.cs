/*
 * Titles tree nodes: a folder shows its name and item count, as Inbox (12); a group its Title;
 * others empty text.
 */
using Aspose.Email.Storage.Pst;
using JalviTix.ViewModels;

namespace JalviTix.Converters;

public class TreeNodeToTitleConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            FolderInfo folder => $"{folder.DisplayName} ({folder.ContentCount})",
            FolderGroup group => group.Title,
            _ => ""
        };
}
