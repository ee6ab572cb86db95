/*
 * Declares a public class with no members.
 */
namespace JalviTix.Services;

public class PlaywrightPdfService
{
}
