// Stand-in for the paid Aspose.Email library (Aspose.Email.Mapi): only the members this project
// calls, filled from a mailbox written as JSON (see PersonalStorage). Not the real library.
using System.Text.Json.Serialization;

namespace Aspose.Email.Mapi;

public interface IMapiMessageItem { }

public enum MapiRecipientType { MAPI_TO = 1, MAPI_CC = 2, MAPI_BCC = 3 }

[Flags]
public enum MapiMessageFlags { MSGFLAG_READ = 1 }

public static class MapiPropertyTag
{
    public const long PR_ATTACH_NUM = 0x0E210003;
    public const long PR_IMPORTANCE = 0x00170003;
    public const long PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001F;
}

public class MapiProperty(object? value)
{
    public string? GetString() => value?.ToString();
    public override string ToString() => value?.ToString() ?? "";
    internal object? Value => value;
}

public class MapiRecipient
{
    public string? DisplayName { get; set; }
    public string? EmailAddress { get; set; }
    public MapiRecipientType RecipientType { get; set; }
}

public class MapiAttachment
{
    public string? DisplayName { get; set; }
    public string? LongFileName { get; set; }
    public byte[] BinaryData { get; set; } = [];
    public string? MimeTag { get; set; }
    public Dictionary<long, MapiProperty> Properties { get; } = new();
}

public class MapiMessage : IMapiMessageItem
{
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public string? BodyHtml { get; set; }
    public string? BodyRtf { get; set; }
    public string? SenderName { get; set; }
    public string? SenderEmailAddress { get; set; }
    public DateTime DeliveryTime { get; set; }
    public DateTime ClientSubmitTime { get; set; }
    public MapiMessageFlags Flags { get; set; }
    public string[]? Categories { get; set; }
    public List<MapiRecipient> Recipients { get; set; } = [];
    public List<MapiAttachment> Attachments { get; set; } = [];
    public Dictionary<long, MapiProperty> Properties { get; } = new();
    [JsonInclude] internal int? Importance { get; set; }
    [JsonInclude] internal string? TransportMessageHeaders { get; set; }
    /// <summary>
    /// Here an item becomes a calendar or contact only when the JSON carries one; the library
    /// chooses by the message's class and knows more kinds, such as tasks.
    /// </summary>
    [JsonInclude] internal MapiCalendar? Calendar { get; set; }
    [JsonInclude] internal MapiContact? Contact { get; set; }

    public int? GetPropertyInt32(long tag) =>
        Properties.TryGetValue(tag, out var p) && p.Value is int i ? i : null;

    // Appointments and contacts carry their own item; anything else stays a plain message.
    public IMapiMessageItem ToMapiMessageItem() => (IMapiMessageItem?)Calendar ?? (IMapiMessageItem?)Contact ?? this;

    internal void Load()
    {
        if (Importance != null) Properties[MapiPropertyTag.PR_IMPORTANCE] = new MapiProperty(Importance);
        if (TransportMessageHeaders != null)
            Properties[MapiPropertyTag.PR_TRANSPORT_MESSAGE_HEADERS] = new MapiProperty(TransportMessageHeaders);
        for (int i = 0; i < Attachments.Count; i++)
            Attachments[i].Properties[MapiPropertyTag.PR_ATTACH_NUM] = new MapiProperty(i);
    }
}

public class MapiCalendar : IMapiMessageItem
{
    public string? Subject { get; set; }
    public string? Location { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? Body { get; set; }
}

public class MapiContact : IMapiMessageItem
{
    public MapiContactNamePropertySet NameInfo { get; set; } = new();
    public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; } = new();
    public MapiContactTelephonePropertySet Telephones { get; set; } = new();
}

public class MapiContactNamePropertySet { public string? DisplayName { get; set; } }

public class MapiContactElectronicAddressPropertySet { public MapiContactElectronicAddress Email1 { get; set; } = new(); }

public class MapiContactElectronicAddress { public string? EmailAddress { get; set; } }

public class MapiContactTelephonePropertySet { public string? MobileTelephoneNumber { get; set; } }
