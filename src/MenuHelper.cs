/*
 * Declares a static class with no members in the root namespace.
 */
namespace JalviTix;

public static class MenuHelper
{
}
