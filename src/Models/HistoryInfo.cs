/*
 * Holds the result of one migration or retry run: the source file, the target mailbox, start and
 * end times, and counts of messages and failed attachments.
 */
namespace JalviTix.Models;

public class HistoryInfo
{
    public string FilePath { get; set; } = "";
    public string Mailbox { get; set; } = "";
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int TotalMessages { get; set; }
    public int MigratedMessages { get; set; }
    public int SkippedMessages { get; set; }
    public int FailedMessages { get; set; }
    public int FailedAttachments { get; set; }
}
