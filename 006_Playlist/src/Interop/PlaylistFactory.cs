/*
 * Gives static entry points into playlist_shared.dll for loading a playlist from a URI, saving
 * one, creating an empty one, checking whether a URI is supported, and listing the supported file
 * types. Each Peru.Uri overload rejects null or empty input, converts the URI to text and hands it
 * to the string overload. The string overload checks again and then calls the native function. A
 * zero native handle becomes null, and a non-zero handle is wrapped in PlaylistFile or
 * PlaylistType. A native integer result counts as success only when it equals 1.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

using Playlist;

namespace Playlist.Interop
{
    public static class PlaylistFactory
    {
        /// <summary>
        /// Every import below loads from this library with the StdCall convention, and strings are
        /// marshalled as UTF-16 LPWStr.
        /// </summary>
        const string DllName = "playlist_shared.dll";

        #region DLL Imports

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr playlist_shared_PlaylistFactory_loadPlaylist([MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern int playlist_shared_PlaylistFactory_savePlaylist(IntPtr playlistInstance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr playlist_shared_PlaylistFactory_getEmptyPlaylist();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern int playlist_shared_PlaylistFactory_isPlaylistSupported([MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern int playlist_shared_PlaylistFactory_getSupportedFileTypesCount();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr playlist_shared_PlaylistFactory_getSupportedFileTypeAt(int index);

        #endregion

        public static PlaylistFile LoadPlaylist(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
                return null;

            return LoadPlaylist(uri.ToString());
        }

        public static PlaylistFile LoadPlaylist(string uri)
        {
            if (uri == null || uri.Length < 1)
                return null;
            IntPtr instance = playlist_shared_PlaylistFactory_loadPlaylist(uri);
            // A zero handle is turned into null, so callers test for null rather than catching an
            // exception.
            if (instance == IntPtr.Zero)
                return null;
            return new PlaylistFile(instance);
        }

        public static bool SavePlaylist(PlaylistFile playlist, Peru.Uri uri)
        {
            // A playlist with no items is refused before any native save. A fresh GetEmptyPlaylist
            // result therefore cannot be saved until an item is added. Reading ItemCount is itself
            // a native call.
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.IsEmpty)
            {
                return false;
            }

            return SavePlaylist(playlist, uri.ToString());
        }

        public static bool SavePlaylist(PlaylistFile playlist, string uri)
        {
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.Length < 1)
            {
                return false;
            }

            // Only a native return of exactly 1 gives true; 0 or any other value gives false.
            return playlist_shared_PlaylistFactory_savePlaylist(playlist.Instance, uri) == 1;
        }

        public static PlaylistFile GetEmptyPlaylist()
        {
            IntPtr instance = playlist_shared_PlaylistFactory_getEmptyPlaylist();
            if (instance == IntPtr.Zero)
                return null;
            return new PlaylistFile(instance);
        }

        public static bool IsPlaylistSupported(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
                return false;
            return IsPlaylistSupported(uri.ToString());
        }

        public static bool IsPlaylistSupported(string uri)
        {
            if (uri == null || uri.Length < 1)
                return false;
            if (playlist_shared_PlaylistFactory_isPlaylistSupported(uri) == 1)
                return true;
            return false;
        }

        /// <summary>
        /// The count is read from the native side on every access, not cached. Pair it with
        /// GetPlayListType to walk the indices from 0 to PlaylistTypeCount - 1.
        /// </summary>
        public static int PlaylistTypeCount
        {
            get { return playlist_shared_PlaylistFactory_getSupportedFileTypesCount(); }
        }

        public static PlaylistType GetPlayListType(int index)
        {
            // The index is not range-checked here, so the native function decides what an
            // out-of-range index returns. A zero result becomes null.
            IntPtr instance = playlist_shared_PlaylistFactory_getSupportedFileTypeAt(index);
            if (instance == IntPtr.Zero)
                return null;
            // The PlaylistType constructor reads its whole extension list at once, so each call
            // makes further native calls.
            return new PlaylistType(instance);
        }
    }
}
