/*
 * Wraps one native track record, as handed out by AudioCDInfo.GetTrack, as a managed object with
 * title, date, artist and genre. The constructor reads all four strings once, so later native
 * changes are not reflected. Unlike AudioCDInfo, the class does not derive from BaseObject and
 * keeps no handle after construction.
 */
using System;
using System.Runtime.InteropServices;
using Peru;


namespace FreeDB.Interop
{
    public class AudioTrackInfo
    {
        #region FreeDB bridge declarations

        /// <summary>
        /// Each getter returns a native string pointer, which the constructor converts through
        /// Utils.getStringFromIntPtr.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioTrackInfo_getTitle(
          IntPtr pTrackInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioTrackInfo_getDate(
          IntPtr pTrackInfo
        );

        [DllImport("freedb_shared.dll", EntryPoint = "FreeDB_AudioTrackInfo_getArtist", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioTrackInfo_getArtist(
          IntPtr pTrackInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_AudioTrackInfo_getGenre(
          IntPtr pTrackInfo
        );

        #endregion


        #region Properties

        /// <summary>
        /// Title of the track
        /// </summary>
        public string Title { get; private set; } = string.Empty;


        /// <summary>
        /// Date of the track's release (local format, is a string)
        /// </summary>
        public string Date { get; private set; } = string.Empty;


        /// <summary>
        /// Artist of the track
        /// </summary>
        public string Artist { get; private set; } = string.Empty;


        /// <summary>
        /// Genre of the track
        /// </summary>
        public string Genre { get; private set; } = string.Empty;

        #endregion


        #region Construction

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="_Instance">C++ relay object object</param>
        public AudioTrackInfo(
          IntPtr _Instance
        )
        {
            // A zero handle skips every native call, which leaves all four properties as empty
            // strings rather than null.
            if (_Instance != IntPtr.Zero)
            {
                BaseObject _base = new BaseObject(_Instance);
                Title = Utils.getStringFromIntPtr(FreeDB_AudioTrackInfo_getTitle(_Instance));
                Date = Utils.getStringFromIntPtr(FreeDB_AudioTrackInfo_getDate(_Instance));
                Artist = Utils.getStringFromIntPtr(FreeDB_AudioTrackInfo_getArtist(_Instance));
                Genre = Utils.getStringFromIntPtr(FreeDB_AudioTrackInfo_getGenre(_Instance));
            }
        }

        #endregion
    }
}
