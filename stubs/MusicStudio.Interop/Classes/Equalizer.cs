// Stand-in for the maker's MusicStudio.Interop library: Equalizer, the engine's shared equalizer.
namespace MusicStudio.Interop.Classes
{
    public static class Equalizer
    {
        /// <summary>
        /// Releases the shared equalizer at exit. The stand-in engine applies no equalizer, so it holds none to release.
        /// </summary>
        public static void Release()
        {
        }
    }
}
