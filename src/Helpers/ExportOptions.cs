/*
 * Lists the export formats as plain enum values, numbered from zero.
 */
namespace JalviTix.Helpers
{
    public enum ExportOptions
    {
        PST,
        MSG,
        EML,
        EMLX,
        HTML,
        MHTML,
        SingleMBOX,
        SeparateMBOX
    }
}
