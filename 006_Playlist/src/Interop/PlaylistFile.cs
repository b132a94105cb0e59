/*
 * Wraps a native playlist handle as a Peru.BaseObject. Item count, items, album and album artist
 * are read through playlist_shared.dll on each access, while the caps value is read once in the
 * constructor and cached. Items created by AddItem are handed to the native playlist and also kept
 * in m_aOwnedItems, so Dispose can dispose them before disposing the base object. Items returned
 * by GetItem are new wrappers and are not tracked. Native string pointers are copied through a
 * Peru.String, which a using block then disposes.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Playlist;

namespace Playlist.Interop
{
    public class PlaylistFile : Peru.BaseObject
    {
        /// <summary>
        /// The zero member stands for the base set with no extra bits. Album and Artist are
        /// independent bits, so a value of 3 equals PlaylistCap_All.
        /// </summary>
        [Flags]
        public enum PlaylistCaps
        {
            PlaylistCap_Title_Offset_Duration = 0,
            PlaylistCap_Album = 1 << 0,
            PlaylistCap_Artist = 1 << 1,
            PlaylistCap_All = PlaylistCap_Album | PlaylistCap_Artist,
        };


        #region DLL Imports
        const string DllName = "playlist_shared.dll";
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_Playlist_getItemsCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_Playlist_getItemAt(IntPtr instance, int index);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_Playlist_addItem(IntPtr instance, IntPtr item);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_Playlist_getCaps(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_Playlist_getAlbum(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_Playlist_setAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sAlbum);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_Playlist_getAlbumArtist(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_Playlist_setAlbumArtist(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sArtist);
        #endregion


        /// <summary>
        /// Holds wrappers for items created by AddItem; Dispose disposes each of them.
        /// </summary>
        private List<PlaylistItem> m_aOwnedItems;
        private PlaylistCaps m_caps;

        public PlaylistFile(IntPtr instance) : base(instance)
        {
            m_aOwnedItems = new List<PlaylistItem>();
            // With a zero handle no native call is made, and m_caps keeps its default of 0, which
            // is PlaylistCap_Title_Offset_Duration.
            if (instance != IntPtr.Zero)
            {
                int nCaps = playlist_shared_Playlist_getCaps(instance);
                // Enum.Parse reads the numeric text as a value of the enum. For example, nCaps 2
                // becomes "2" and then PlaylistCap_Artist. A number with no named member, such as
                // 4, is still accepted as a plain numeric value and does not throw.
                m_caps = (PlaylistCaps)Enum.Parse(typeof(PlaylistCaps), nCaps.ToString());
            }
        }

        public override void Dispose()
        {
            // Owned items are disposed only when the handle is non-zero; base.Dispose runs in
            // every case.
            if (instance != IntPtr.Zero)
            {
                foreach (PlaylistItem item in m_aOwnedItems)
                {
                    item.Dispose();
                }
                m_aOwnedItems = null;
            }
            base.Dispose();
        }

        public int ItemCount
        {
            // Not cached, so every read crosses into native code. The SavePlaylist checks and any
            // loop over GetItem each pay that cost.
            get { return playlist_shared_Playlist_getItemsCount(instance); }
        }

        public PlaylistItem GetItem(int index)
        {
            // Each call returns a new wrapper around the native item. It is not added to
            // m_aOwnedItems, so disposing it is up to the caller.
            IntPtr playlistItemInstance = playlist_shared_Playlist_getItemAt(instance, index);
            if (playlistItemInstance != IntPtr.Zero)
            {
                return new PlaylistItem(playlistItemInstance);
            }
            return null;
        }

        public bool AddItem(Peru.Uri itemUri, string itemTitle)
        {
            PlaylistItem item = new PlaylistItem(itemUri, itemTitle);
            if (item == null)
            {
                return false;
            }

            // If native returns 1, the wrapper is kept for disposal along with the playlist. Any
            // other result disposes it at once and returns false.
            if (playlist_shared_Playlist_addItem(instance, item.Instance) == 1)
            {
                m_aOwnedItems.Add(item);
                return true;
            }
            item.Dispose();
            return false;
        }

        public PlaylistCaps Caps
        {
            // Returns the value cached in the constructor, so later native changes are not seen
            // here.
            get { return m_caps; }
        }

        public string Album
        {
            get
            {
                IntPtr pString = playlist_shared_Playlist_getAlbum(instance);
                if (pString == IntPtr.Zero)
                    return null;
                // The using block disposes the Peru.String wrapper after its managed string copy
                // has been taken.
                using (Peru.String theString = new Peru.String(pString))
                {
                    return theString.ToString();
                }
            }
            set
            {
                // The native integer result is discarded, so a failed set is not reported to the
                // caller.
                playlist_shared_Playlist_setAlbum(instance, value);
            }
        }

        public string AlbumArtist
        {
            get
            {
                IntPtr pString = playlist_shared_Playlist_getAlbumArtist(instance);
                if (pString == IntPtr.Zero)
                    return null;
                using (Peru.String theString = new Peru.String(pString))
                {
                    return theString.ToString();
                }
            }
            set
            {
                // As with Album, the native status is dropped, and a null value is passed on as a
                // null string pointer.
                playlist_shared_Playlist_setAlbumArtist(instance, value);
            }
        }
    }
}
