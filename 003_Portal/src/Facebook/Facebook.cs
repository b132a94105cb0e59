/*
 * Facebook calls on a native portal handle: reading posts, creating and listing albums for a
 * profile, and uploading a photo to an album. The album calls default the profile to "me" when
 * none is given. Creating, listing and uploading throw PortalException when native returns a zero
 * pointer. GetPosts wraps whatever pointer comes back.
 */
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.Facebook
{
    public class Facebook : Portal
    {
        public Facebook(System.IntPtr instance)
        : base(instance)
        {            
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_getPosts", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Facebook_getPosts(System.IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_CreateAlbum", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Facebook_CreateAlbum(System.IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string message, [MarshalAs(UnmanagedType.LPWStr)]string profileId);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_GetAlbumList", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Facebook_GetAlbumList(System.IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string profileId);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Facebook_UploadPhoto", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Facebook_UploadPhoto(System.IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri, [MarshalAs(UnmanagedType.LPWStr)] string message, [MarshalAs(UnmanagedType.LPWStr)] string albumId);

        public GetPostsResult GetPosts()
        {
            // No zero check is made here; the result wrapper is built from any pointer that native
            // returns.
            return new GetPostsResult(PORTAL_Facebook_getPosts(Instance));
        }

        public Album CreateAlbum(string message)
        {
            return CreateAlbum(message, "me");
        }

        public Album CreateAlbum(string message, string profileId)
        {
            System.IntPtr ptr = PORTAL_Facebook_CreateAlbum(Instance, message, profileId);
            // A zero pointer becomes a PortalException, so a returned Album always has a non-zero
            // handle.
            if (ptr == System.IntPtr.Zero)
                throw new PortalException("could not create album");

            return new Album(ptr);
        }

        public AlbumList GetAlbumList()
        {
            return GetAlbumList("me");
        }

        public AlbumList GetAlbumList(string profileId)
        {
            // profileId is passed through unchanged; the one-argument overload supplies "me".
            System.IntPtr ptr = PORTAL_Facebook_GetAlbumList(Instance, profileId);
            if (ptr == System.IntPtr.Zero)
                throw new PortalException("could not fetch album list");

            return new AlbumList(ptr);
        }

        /// <summary>
        /// uri, message and albumId are passed as UTF-16 strings. A zero result throws, and
        /// otherwise the returned Photo wraps the native photo handle.
        /// </summary>
        public Photo UploadPhoto(string uri, string message, string albumId)
        {
            System.IntPtr ptr = PORTAL_Facebook_UploadPhoto(Instance, uri, message, albumId);
            if (ptr == System.IntPtr.Zero)
                throw new PortalException("could not upload photo");

            return new Photo(ptr);
        }
    }
}
