/*
 * Internal class with only an empty constructor and no state.
 */
namespace Adav2.Interop
{
    internal class File
    {
        public File()
        {
        }
    }
}
