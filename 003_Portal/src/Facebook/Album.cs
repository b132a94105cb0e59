/*
 * Wraps a native album handle as a Facebook album, taken from an existing album or a raw pointer.
 */
using System;

namespace Portal.Facebook
{
    public class Album : global::Portal.Album
    {
        public Album(global::Portal.Album album)
            : base(album.Instance)
        {
            // The source album gives up ownership of the handle it now shares with this wrapper.
            album.OwnsInstance = false;
        }

        public Album(IntPtr _instance) : base(_instance)
        { }
    }
}
