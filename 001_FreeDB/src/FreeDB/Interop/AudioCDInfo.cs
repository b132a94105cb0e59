/*
 * Wraps a native audio CD record from freedb_shared.dll as a managed object that holds the
 * disc-level title, date, artist and genre. The constructor reads all four strings and the track
 * count from the native pointer once, so these properties are snapshots taken at construction, not
 * live lookups. Per-track data is not cached. GetTrack asks the native side for a track pointer on
 * each call and wraps it in a new AudioTrackInfo.
 */
using System;
using System.Runtime.InteropServices;
using Peru;


namespace FreeDB.Interop
{
    /// <summary>
    /// Keeps the native handle in BaseObject, and GetTrack reads it back through Instance after
    /// construction.
    /// </summary>
    public class AudioCDInfo : BaseObject
    {
        #region FreeDB bridge declarations

        /// <summary>
        /// Each of the four string getters returns a native pointer, which the constructor turns
        /// into a managed string with Utils.getStringFromIntPtr.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioCDInfo_getTitle(
          IntPtr pAudioCdInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioCDInfo_getDate(
          IntPtr pAudioCdInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioCDInfo_getArtist(
          IntPtr pAudioCdInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioCDInfo_getGenre(
          IntPtr pAudioCdInfo
        );

        /// <summary>
        /// This is called once, in the constructor, and the result is cached in TrackCount, which
        /// GetTrack uses for its bounds check.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_AudioCDInfo_getTrackInfoCount(
          IntPtr pAudioCdInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioCDInfo_getTrackInfo(
          IntPtr pAudioCdInfo,

          int nTrackIndex
        );

        #endregion


        #region Properties

        /// <summary>
        /// Title of the CD
        /// </summary>
        public string Title { get; private set; } = string.Empty;


        /// <summary>
        /// Date of the CD's release (local format, is a string)
        /// </summary>
        public string Date { get; private set; } = string.Empty;


        /// <summary>
        /// Artist of the CD
        /// </summary>
        public string Artist { get; private set; } = string.Empty;


        /// <summary>
        /// Genre of the CD
        /// </summary>
        public string Genre { get; private set; } = string.Empty;

        #endregion


        #region Construction

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="_Instance">C++ relay object object</param>
        public AudioCDInfo(
          IntPtr _Instance
        ) : base(_Instance)
        {
            // With a zero handle no native call is made. All four strings stay empty and
            // TrackCount stays 0, so every later GetTrack call returns null.
            if (_Instance != IntPtr.Zero)
            {
                Title = Utils.getStringFromIntPtr(FreeDB_AudioCDInfo_getTitle(_Instance));
                Date = Utils.getStringFromIntPtr(FreeDB_AudioCDInfo_getDate(_Instance));
                Artist = Utils.getStringFromIntPtr(FreeDB_AudioCDInfo_getArtist(_Instance));
                Genre = Utils.getStringFromIntPtr(FreeDB_AudioCDInfo_getGenre(_Instance));

                TrackCount = FreeDB_AudioCDInfo_getTrackInfoCount(_Instance);
            }
        }

        #endregion


        #region Track information

        /// <summary>
        /// Get number of tracks
        /// </summary>
        public int TrackCount { get; private set; }


        /// <summary>
        /// Get element of the track list
        /// </summary>
        /// <param name="trackIndex"></param>
        /// <returns></returns>
        public AudioTrackInfo GetTrack(
          int trackIndex
        )
        {
            // The index is checked against the cached count. For example, with TrackCount 12,
            // indices 0 through 11 pass, while -1 or 12 return null before any native call.
            if (Instance == IntPtr.Zero ||
                trackIndex < 0 || trackIndex >= TrackCount)
            {
                return null;
            }

            IntPtr pTrackInfo = FreeDB_AudioCDInfo_getTrackInfo(Instance, trackIndex);
            // The native side can still hand back no track for an index in range, and that case is
            // also reported as null, so callers check the result either way.
            if (pTrackInfo == IntPtr.Zero)
            {
                return null;
            }

            return new AudioTrackInfo(pTrackInfo);
        }

        #endregion
    }
}
