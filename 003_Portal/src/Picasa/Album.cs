/*
 * Picasa album type; the copy constructor takes over another album's native handle and clears that
 * album's OwnsInstance flag.
 */
using System;

namespace Portal.Picasa
{
    /// <summary>
    /// The Picasa album.
    /// </summary>
    public class Album : global::Portal.Album
    {
        public Album(global::Portal.Album album) : base(album.Instance)
        {
            album.OwnsInstance = false;
        }

        public Album(IntPtr _instance) : base(_instance) { }
    }
}
