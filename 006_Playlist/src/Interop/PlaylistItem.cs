/*
 * Wraps one native playlist item handle. Title, URI, source start offset, duration, album and
 * artist are exposed as properties that call into playlist_shared.dll on every access, and nothing
 * is cached on the managed side. An instance either creates a new native item, blank or from a URI
 * and title, or wraps an existing handle such as one returned by PlaylistFile.GetItem. String
 * getters return null for a zero pointer and otherwise copy the text through a disposed
 * Peru.String. Setters pass values straight through and ignore the native status code.
 */
using System;
using System.Runtime.InteropServices;

namespace Playlist.Interop
{
    public class PlaylistItem : Peru.BaseObject
    {
        #region DLL Imports
        const string DllName = "playlist_shared.dll";
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlayListItem_createNew();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlayListItem_createNew1([MarshalAs(UnmanagedType.LPWStr)] string uri, [MarshalAs(UnmanagedType.LPWStr)] string title);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlayListItem_getTitle(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlayListItem_setTitle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string title);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlayListItem_getUri(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlayListItem_setUri(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern double playlist_shared_PlayListItem_getSourceStartOffset(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlayListItem_setSourceStartOffset(IntPtr instance, double fSourceStartOffset);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern double playlist_shared_PlayListItem_getDuration(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlayListItem_setDuration(IntPtr instance, double fDuration);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlayListItem_getAlbum(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlayListItem_setAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sAlbum);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr playlist_shared_PlayListItem_getArtist(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int playlist_shared_PlayListItem_setArtist(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sArtist);
        #endregion

        /// <summary>
        /// The native item is created before the base constructor runs, and the returned handle is
        /// passed on without a zero check.
        /// </summary>
        public PlaylistItem() : base(playlist_shared_PlayListItem_createNew())
        {
        }

        /// <summary>
        /// A null Uri reaches native as a null string pointer. PlaylistFile.AddItem builds its
        /// items through this constructor.
        /// </summary>
        public PlaylistItem(Peru.Uri uri, string title) : base(playlist_shared_PlayListItem_createNew1(uri == null ? null : uri.ToString(), title))
        {
        }

        /// <summary>
        /// Wraps an existing handle without creating anything on the native side.
        /// </summary>
        public PlaylistItem(IntPtr instance) : base(instance)
        {
        }

        public string Title
        {
            get
            {
                // A zero pointer gives null; otherwise the text is copied and the Peru.String
                // wrapper is disposed by the using block.
                IntPtr pString = playlist_shared_PlayListItem_getTitle(instance);
                if (pString == IntPtr.Zero)
                    return null;
                using (Peru.String theString = new Peru.String(pString))
                {
                    return theString.ToString();
                }
            }
            set
            {
                // The native status result is dropped, so a failed set goes unnoticed.
                playlist_shared_PlayListItem_setTitle(instance, value);
            }
        }

        public Peru.Uri Uri
        {
            get
            {
                IntPtr pString = playlist_shared_PlayListItem_getUri(instance);
                if (pString == IntPtr.Zero)
                    return null;

                // A zero-length string is treated like a zero pointer. The getter returns null in
                // both cases and builds a Peru.Uri only from non-empty text.
                string sUri = null;
                using (Peru.String theString = new Peru.String(pString))
                {
                    sUri = theString.ToString();
                }

                if (sUri == null || sUri.Length < 1)
                    return null;
                return new Peru.Uri(sUri);
            }
            set
            {
                // A null Uri is sent as a null string pointer; any other Uri is sent in its
                // ToString form.
                playlist_shared_PlayListItem_setUri(instance, value == null ? null : value.ToString());
            }
        }

        /// <summary>
        /// Each get and set is a native call, and the setter's integer result is ignored.
        /// </summary>
        public double SourceStartOffset
        {
            get { return playlist_shared_PlayListItem_getSourceStartOffset(instance); }
            set { playlist_shared_PlayListItem_setSourceStartOffset(instance, value); }
        }

        /// <summary>
        /// Read and written through native code each time, with the double passed by value; the
        /// setter's result is ignored.
        /// </summary>
        public double Duration
        {
            get { return playlist_shared_PlayListItem_getDuration(instance); }
            set { playlist_shared_PlayListItem_setDuration(instance, value); }
        }

        public string Album
        {
            get
            {
                // Same pattern as Title: zero gives null, and any other pointer is copied through
                // a disposed Peru.String.
                IntPtr pString = playlist_shared_PlayListItem_getAlbum(instance);
                if (pString == IntPtr.Zero)
                    return null;
                using (Peru.String theString = new Peru.String(pString))
                {
                    return theString.ToString();
                }
            }
            set
            {
                playlist_shared_PlayListItem_setAlbum(instance, value);
            }
        }

        public string Artist
        {
            get
            {
                // A zero pointer gives null, so callers cannot tell an unset artist from a failed
                // read.
                IntPtr pString = playlist_shared_PlayListItem_getArtist(instance);
                if (pString == IntPtr.Zero)
                    return null;
                using (Peru.String theString = new Peru.String(pString))
                {
                    return theString.ToString();
                }
            }
            set
            {
                // The native status result is discarded.
                playlist_shared_PlayListItem_setArtist(instance, value);
            }
        }
    }
}
