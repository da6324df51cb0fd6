/*
 * Declares an internal static class that has no members.
 */
namespace SalaahTimes.Extensions
{
    static class Extensions
    {
    }
}
