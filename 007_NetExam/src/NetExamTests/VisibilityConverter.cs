/*
 * Holds an empty class with no members, which converts nothing.
 */
namespace IA_Testing.Converters
{
    class VisibilityConverter
    {
    }
}
