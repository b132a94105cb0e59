/*
 * Wraps the native handle of one supported playlist file type, as returned by
 * PlaylistFactory.GetPlayListType. The extension list is read from native once in the constructor
 * and cached in m_extensions, while DisplayName is read on each access. Load and save mirror the
 * factory methods but run through this type's handle, with the same checks. Uri overloads reject
 * null or empty input and hand off to string overloads, zero handles become null, and only a
 * native 1 means success.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Playlist;

namespace Playlist.Interop
{
    public class PlaylistType : Peru.BaseObject
    {
        #region DLL Imports
        const string DllName = "playlist_shared.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlaylistFileType_loadPlaylist(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlaylistFileType_savePlaylist(IntPtr instance, IntPtr playlistInstance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlaylistFileType_isExtensionSupported(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string extension);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlaylistFileType_getDisplayName(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlaylistFileType_getExtensionsCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlaylistFileType_getExtensionAt(IntPtr instance, int index);

        #endregion

        /// <summary>
        /// Filled only by the constructor. It stays empty when the handle is zero, when the count
        /// is zero or negative, or when every pointer is zero.
        /// </summary>
        private List<string> m_extensions = new List<string>();
        public PlaylistType(IntPtr instance) : base(instance)
        {
            if (instance == IntPtr.Zero)
                return;
            int nCount = playlist_shared_PlaylistFileType_getExtensionsCount(instance);
            if (nCount <= 0)
                return;
            // Zero pointers are skipped rather than stored. For example, nCount 3 with a zero
            // pointer at index 1 gives two extensions, taken from indices 0 and 2.
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                IntPtr pString = playlist_shared_PlaylistFileType_getExtensionAt(instance, nIndex);
                if (pString == IntPtr.Zero)
                    continue;
                using (Peru.String theString = new Peru.String(pString))
                {
                    m_extensions.Add(theString.ToString());
                }
            }
        }

        public PlaylistFile LoadPlaylist(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
                return null;
            return LoadPlaylist(uri.ToString());
        }

        public PlaylistFile LoadPlaylist(string uri)
        {
            if (uri == null || uri.Length < 1)
                return null;
            // Loads through this type's handle. A zero result gives null, and any other result is
            // wrapped in a new PlaylistFile.
            IntPtr instancePlaylist = playlist_shared_PlaylistFileType_loadPlaylist(instance, uri);
            if (instancePlaylist == IntPtr.Zero)
                return null;

            return new PlaylistFile(instancePlaylist);

        }

        public bool SavePlaylist(PlaylistFile playlist, Peru.Uri uri)
        {
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.IsEmpty)
            {
                return false;
            }

            return SavePlaylist(playlist, uri.ToString());
        }

        public bool SavePlaylist(PlaylistFile playlist, string uri)
        {
            // As in the factory, a playlist with no items is refused before any native call.
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.Length < 1)
            {
                return false;
            }

            // Both this type's handle and the playlist handle go to native, and only a result of 1
            // counts as success.
            return playlist_shared_PlaylistFileType_savePlaylist(instance, playlist.Instance, uri) == 1;
        }

        public bool IsExtensionSupported(string ext)
        {
            if (ext == null || ext.Length < 1)
                return false;

            // Asks the native side rather than searching the cached m_extensions list.
            if (playlist_shared_PlaylistFileType_isExtensionSupported(instance, ext) == 1)
                return true;
            return false;

        }

        public string DisplayName
        {
            get
            {
                // Not cached like Extensions; every read is a native call, and a zero pointer
                // gives null.
                IntPtr pString = playlist_shared_PlaylistFileType_getDisplayName(instance);
                if (pString == IntPtr.Zero)
                    return null;
                using (Peru.String theString = new Peru.String(pString))
                {
                    return theString.ToString();
                }
            }
        }

        public string[] Extensions
        {
            // ToArray returns a new copy on each call, so changes to the array do not reach
            // m_extensions.
            get { return m_extensions.ToArray(); }
        }
    }
}
