/*
 * Declares the static class Constants, which holds no members.
 */
namespace Utilities
{
    public static class Constants
    {
    }
}
