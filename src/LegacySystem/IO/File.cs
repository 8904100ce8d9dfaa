/*
 * Declares an empty class named File in the LegacySystem.IO namespace.
 */
namespace LegacySystem.IO
{
    public class File
    {
    }
}
