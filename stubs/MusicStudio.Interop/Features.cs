// Stand-in for the maker's MusicStudio.Interop library: Features, the engine's switches; everything the program
// offers is switched on.
namespace MusicStudio.Interop
{
    public class Features
    {
        public bool EnableMp3Support { get { return true; } }
        public bool EnableWmaSupport { get { return true; } }
        public bool EnableOggSupport { get { return true; } }
        public bool EnableWavSupport { get { return true; } }
        public bool EnableFlacSupport { get { return true; } }
        public bool EnableOpusSupport { get { return true; } }
        public bool EnableAacSupport { get { return true; } }
        public bool EnableApeSupport { get { return true; } }
        /// <summary>
        /// The codec page offers the device profiles (Apple, Android, Windows).
        /// </summary>
        public bool EnableDeviceFormats { get { return true; } }
        /// <summary>
        /// After a CD lookup the rip page opens the drag-and-drop cover search.
        /// </summary>
        public bool HasDragAndDropCoverSearch { get { return true; } }
        /// <summary>
        /// The edit-files editor has three rows.
        /// </summary>
        public bool EditThreeTrackSupport { get { return true; } }
    }
}
