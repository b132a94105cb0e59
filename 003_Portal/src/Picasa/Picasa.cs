/*
 * Picasa calls on a native portal handle: create an album from a title and description, list
 * albums, and upload a photo with a title and description into an album. Unlike the Facebook
 * wrapper, none of these methods checks for a zero pointer or throws; each wraps whatever native
 * returns.
 */
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.Picasa
{
    public class Picasa : Portal
    {   
        public Picasa(System.IntPtr instance)
        : base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Picasa_CreateAlbum", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Picasa_CreateAlbum(System.IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string sTitle, [MarshalAs(UnmanagedType.LPWStr)]string sDescription);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Picasa_GetAlbumList", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Picasa_GetAlbumList(System.IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Picasa_UploadPhoto", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern System.IntPtr PORTAL_Picasa_UploadPhoto(System.IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri, [MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string description, [MarshalAs(UnmanagedType.LPWStr)] string albumId);
        
        public Album CreateAlbum(string title, string description)
        {
            // The returned Album wraps the new native album handle as given.
            return new Album(PORTAL_Picasa_CreateAlbum(Instance, title, description)); 
        }

        public AlbumList GetAlbumList()
        {
            return new AlbumList(PORTAL_Picasa_GetAlbumList(Instance));
        }

        public Photo UploadPhoto(string uri, string title, string description, string albumId)
        {
            // All four strings are passed as UTF-16, and albumId picks the target album.
            return new Photo(PORTAL_Picasa_UploadPhoto(Instance, uri, title, description, albumId));
        }
    }
}
