/*
 * Holds the disc layout that a FreeDB query is built from, as a thin wrapper over a native
 * disc-info object in freedb_shared.dll. The object comes from two query command strings, from a
 * JSON log string through createFromJson, or from an existing handle, and tracks are then appended
 * with AddTrack. Nothing is cached on the managed side. Every property and getter calls straight
 * into the native object, so DiscID, TrackCount and LengthSeconds reflect the native state at the
 * moment of the call. UpdateDiscID asks the native side to recompute the ID from its tracks, and
 * the DiscID setter overwrites the ID directly.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Peru;


namespace FreeDB.Interop
{
    /// <summary>
    /// The disc query information required for a query of title information from a FreeDB server
    /// </summary>
    public class FreeDBDiscInfo : BaseObject
    {
        #region FreeDB bridge declarations

        /// <summary>
        /// Both strings are marshaled as UTF-16 pointers. The returned pointer goes straight to the
        /// BaseObject constructor, so a failed creation shows up only through IsValid.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscInfo_Create(
          [MarshalAs(UnmanagedType.LPWStr)] string sQueryCommandOld,
          [MarshalAs(UnmanagedType.LPWStr)] string sQueryCommandEx
        );

        /// <summary>
        /// A zero result means no native object was built from the string, and createFromJson turns
        /// that into null.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscInfo_CreateFromJson(
          [MarshalAs(UnmanagedType.LPWStr)] string sJsonLogString
        );

        /// <summary>
        /// The frame values are 32-bit ints on this boundary, so the Int64 overload of AddTrack
        /// narrows its arguments to match.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_DiscInfo_addTrack(
          IntPtr pDiscInfo,

          int nStartFrame,
          int nPreGap,
          int nFrames
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_DiscInfo_updateDiscID(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_DiscInfo_setDiscID(
          IntPtr pDiscInfo,

          uint nValue
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern UInt32 FreeDB_DiscInfo_getDiscID(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_getTrackCount(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_getTrackStart(
          IntPtr pDiscInfo,

          int nTrack
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_getTrackPregap(
          IntPtr pDiscInfo,

          int nTrack
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_getTrackFrames(
          IntPtr pDiscInfo,

          int nTrack
        );

        /// <summary>
        /// This and FreeDB_DiscInfo_getLengthSeconds are wrapped by read-only properties that query
        /// native code on every access.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_getLastTrackEndOffset(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_getLengthSeconds(
          IntPtr pDiscInfo
        );

        /// <summary>
        /// A C# bool parameter is marshaled by default as a 4-byte Win32 BOOL. The matching getter
        /// returns an int, not a bool.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_DiscInfo_setHasHiddenTrackInPregap(
          IntPtr pDiscInfo,

          bool bValue
        );

        /// <summary>
        /// Returns an int flag. HasHiddenTrackInPreGap treats exactly 1 as true and any other value
        /// as false.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_hasHiddenTrackInPregap(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_DiscInfo_setUseOldQueryFormat(
          IntPtr pDiscInfo,

          bool bValue
        );

        /// <summary>
        /// Returns an int flag as well, which UseOldQueryFormat compares against 1.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_DiscInfo_useOldQueryFormat(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscInfo_getQueryCommandOld(
          IntPtr pDiscInfo
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscInfo_getQueryCommandEx(
          IntPtr pDiscInfo
        );

        /// <summary>
        /// Returns a native string pointer holding the JSON text, which ToJsonString converts.
        /// bPretty is passed through unchanged as a marshaled bool.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_DiscInfo_toJsonString(
          IntPtr pDiscInfo,

          bool bPretty
        );

        #endregion


        #region Construction + Destruction

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="_Instance">Handle of wrapped instance</param>
        public FreeDBDiscInfo(
          IntPtr _Instance
        ) : base(_Instance)
        {
        }


        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="sQueryCommandOld">Query command string in old style</param>
        /// <param name="sQueryCommandEx">Query command string in extended format</param>
        public FreeDBDiscInfo(
          string sQueryCommandOld = "",
          string sQueryCommandEx = ""
        ) : base(
          FreeDB_DiscInfo_Create(
            sQueryCommandOld,
            sQueryCommandEx
          )
        )
        {
        }


        /// <summary>
        /// Unlike the constructors, which wrap whatever handle native creation returns, this
        /// factory reports failure as null, so callers test the result for null rather than
        /// IsValid.
        /// </summary>
        public static FreeDBDiscInfo createFromJson(
          string sJsonLogString
        )
        {
            IntPtr pDiscInfo = FreeDB_DiscInfo_CreateFromJson(
              sJsonLogString
            );

            if (pDiscInfo == IntPtr.Zero)
            {
                return null;
            }

            return new FreeDBDiscInfo(pDiscInfo);
        }

        #endregion


        #region Access

        /// <summary>
        /// Is this object in a valid state
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The access members below pass Instance to native code without a check of their
                // own, so callers test this property first.
                return Instance != IntPtr.Zero;
            }
        }


        /// <summary>
        /// Add track information
        /// </summary>
        /// <param name="nStartFrame"></param>
        /// <param name="nPreGap"></param>
        /// <param name="nFrames"></param>
        public void AddTrack(
          int nStartFrame,
          int nPreGap,
          int nFrames
        )
        {
            // The three values go to native code in this order: start frame, pregap, frame count.
            // GetTrackStart, GetTrackPreGap and GetTrackFrames later read them back by index.
            FreeDB_DiscInfo_addTrack(
              Instance,

              nStartFrame,
              nPreGap,
              nFrames
            );
        }


        /// <summary>
        /// Add track information
        /// </summary>
        /// <param name="nStartFrame"></param>
        /// <param name="nPreGap"></param>
        /// <param name="nFrames"></param>
        public void AddTrack(
          Int64 nStartFrame,
          Int64 nPreGap,
          Int64 nFrames
        )
        {
            // Each cast narrows the value to 32 bits. In an unchecked context a value outside the
            // Int32 range loses its high bits, for example 4294967296 would arrive as 0, so
            // callers keep the values within Int32.
            FreeDB_DiscInfo_addTrack(
              Instance,

              (int)nStartFrame,
              (int)nPreGap,
              (int)nFrames
            );
        }


        /// <summary>
        /// Update disc ID by current track information
        /// </summary>
        public void UpdateDiscID()
        {
            // The native object recomputes the ID from its current track list. DiscID reads
            // whatever value the native side holds at the time of the read.
            FreeDB_DiscInfo_updateDiscID(
              Instance
            );
        }


        /// <summary>
        /// Disc ID (computed by current track information)
        /// </summary>
        public UInt32 DiscID
        {
            get
            {
                // Read live from native storage on every access, so it changes after UpdateDiscID
                // or after the setter.
                return FreeDB_DiscInfo_getDiscID(
                  Instance
                );
            }
            set
            {
                // Overwrites the stored ID directly. A later UpdateDiscID call replaces it with a
                // value computed from the tracks.
                FreeDB_DiscInfo_setDiscID(
                  Instance,

                  value
                );
            }
        }


        /// <summary>
        /// Number of tracks
        /// </summary>
        public int TrackCount
        {
            get
            {
                // Queried from native code on each access, not cached like AudioCDInfo.TrackCount.
                return FreeDB_DiscInfo_getTrackCount(
                  Instance
                );
            }
        }


        /// <summary>
        /// Logical start frame of a track within stream
        /// </summary>
        /// <param name="nTrackIndex"></param>
        /// <returns></returns>
        public int GetTrackStart(
          int nTrackIndex
        )
        {
            // No bounds check is made on the managed side, so the index goes to native code as
            // given and callers keep it within TrackCount.
            return FreeDB_DiscInfo_getTrackStart(
              Instance,

              nTrackIndex
            );
        }


        /// <summary>
        /// Get number of silent pregap frames of a track
        /// </summary>
        /// <param name="nTrackIndex"></param>
        /// <returns></returns>
        public int GetTrackPreGap(
          int nTrackIndex
        )
        {
            // Like GetTrackStart, the index is passed through without a managed range check.
            return FreeDB_DiscInfo_getTrackPregap(
              Instance,

              nTrackIndex
            );
        }


        /// <summary>
        /// Number of frame of a track (not incl. a pregap!)
        /// </summary>
        /// <param name="nTrackIndex"></param>
        /// <returns></returns>
        public int GetTrackFrames(
          int nTrackIndex
        )
        {
            // Returns the frame count stored by AddTrack for that index. Per the summary, this
            // count excludes the pregap.
            return FreeDB_DiscInfo_getTrackFrames(
              Instance,

              nTrackIndex
            );
        }


        /// <summary>
        /// Logical offset to end of last track
        /// </summary>
        public int LastTrackEndOffset
        {
            get
            {
                return FreeDB_DiscInfo_getLastTrackEndOffset(
                  Instance
                );
            }
        }


        /// <summary>
        /// Length in seconds
        /// </summary>
        public int LengthSeconds
        {
            get
            {
                return FreeDB_DiscInfo_getLengthSeconds(
                  Instance
                );
            }
        }


        /// <summary>
        /// Has a hidden track in pregap
        /// </summary>
        public bool HasHiddenTrackInPreGap
        {
            set
            {
                // The value is marshaled as a Win32 BOOL. Reading it back goes through the int
                // flag getter below.
                FreeDB_DiscInfo_setHasHiddenTrackInPregap(
                  Instance,

                  value
                );
            }
            get
            {
                // Only a native result of exactly 1 maps to true.
                return FreeDB_DiscInfo_hasHiddenTrackInPregap(
                  Instance
                ) == 1;
            }
        }



        /// <summary>
        /// Use the old method of disc query to FreedDB servers
        /// </summary>
        public bool UseOldQueryFormat
        {
            set
            {
                FreeDB_DiscInfo_setUseOldQueryFormat(
                  Instance,

                  value
                );
            }
            get
            {
                // As with the hidden-track flag, only 1 counts as true.
                return FreeDB_DiscInfo_useOldQueryFormat(
                  Instance
                ) == 1;
            }
        }


        /// <summary>
        /// Get queryCommandOld value as string
        /// </summary>
        /// <returns></returns>
        public string GetQueryCommandOld()
        {
            // The pointer from native code goes through Utils.getStringFromIntPtr, the same
            // conversion used for every string getter here.
            return Utils.getStringFromIntPtr(
              FreeDB_DiscInfo_getQueryCommandOld(
                Instance
              )
            );
        }


        /// <summary>
        /// Get queryCommandEx value as string
        /// </summary>
        /// <returns></returns>
        public string GetQueryCommandEx()
        {
            return Utils.getStringFromIntPtr(
              FreeDB_DiscInfo_getQueryCommandEx(
                Instance
              )
            );
        }


        /// <summary>
        /// Converter all object attributes to a
        /// description string in JSON format
        /// </summary>
        /// <param name="bPretty"></param>
        /// <returns></returns>
        public string ToJsonString(
          bool bPretty
        )
        {
            // Produces the JSON form of the native object. createFromJson takes a JSON log string
            // as its input when building an object.
            return Utils.getStringFromIntPtr(
              FreeDB_DiscInfo_toJsonString(
                Instance,

                bPretty
              )
            );
        }

        #endregion
    }
}
