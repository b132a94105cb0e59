/*
 * Wraps a native Discogs image cache that is created for a named temporary subfolder and hands
 * back local URIs for images. Each lookup comes in two forms: a string method calls native and
 * returns null on a zero pointer, and a Peru.Uri method calls the string form and wraps any
 * non-null result. Images can be requested by release id and index or by an online image address.
 * ClearCache forwards to the native clearCache export and discards its int result.
 */
using Peru;
using System;
using System.Runtime.InteropServices;

namespace Portal.Discogs
{
    public class ImageManager : BaseObject
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_ImageManager_create", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_create([MarshalAs(UnmanagedType.LPWStr)] string sTempSubFolderName);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_ImageManager_getLocalTempFolderUri", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_getLocalTempFolderUri(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_ImageManager_getImage", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_getImage(IntPtr instance, int nReleaseId, int nIndex);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_ImageManager_getImage1", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_getImage1(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sOnlineImageUri);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_ImageManager_clearCache", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Discogs_ImageManager_clearCache(IntPtr instance);
        
        /// <summary>
        /// The base is built with a zero handle, and the field is then set from the native create
        /// call. The result is not checked, so a zero from native stays in instance.
        /// </summary>
        public ImageManager(string tempSubFolderName)
        : base(IntPtr.Zero)
        {
            instance = PORTAL_Discogs_ImageManager_create(tempSubFolderName);
        }

        public string GetLocalTempFolderUriString()
        {
            IntPtr localTempFolderUri = PORTAL_Discogs_ImageManager_getLocalTempFolderUri(instance);
            if (localTempFolderUri != IntPtr.Zero)
            {
                return Utils.getStringFromIntPtr(localTempFolderUri);
            }

            return null;
        }

        public Peru.Uri GetLocalTempFolderUri()
        {
            string localTempFolderUriString = GetLocalTempFolderUriString();
            if (localTempFolderUriString != null)
            {
                return new Peru.Uri(localTempFolderUriString);
            }

            return null;
        }
        
        /// <summary>
        /// releaseId and index go to native unchecked. A zero pointer in return gives null.
        /// </summary>
        public string GetImageUriString(int releaseId, int index)
        {
            IntPtr imageUri = PORTAL_Discogs_ImageManager_getImage(instance, releaseId, index);
            if (imageUri != IntPtr.Zero)
            {
                return Utils.getStringFromIntPtr(imageUri);
            }

            return null;
        }

        public Peru.Uri GetImageUri(int releaseId, int index)
        {
            string imageUriString = GetImageUriString(releaseId, index);
            if (imageUriString != null)
            {
                return new Peru.Uri(imageUriString);
            }

            return null;
        }

        public string GetImageUriString(string sOnlineImageUri)
        {
            IntPtr imageUri = PORTAL_Discogs_ImageManager_getImage1(instance, sOnlineImageUri);
            if (imageUri != IntPtr.Zero)
            {
                return Utils.getStringFromIntPtr(imageUri);
            }

            return null;
        }

        /// <summary>
        /// Null or empty input returns null with no native call. Otherwise the Uri is passed on as
        /// its ToString text.
        /// </summary>
        public Peru.Uri GetImageUri(Peru.Uri onlineImageUri)
        {
            if (onlineImageUri == null || onlineImageUri.IsEmpty)
            {
                return null;
            }

            string imageUriString = GetImageUriString(onlineImageUri.ToString());
            if (imageUriString != null)
            {
                return new Peru.Uri(imageUriString);
            }

            return null;
        }

        public void ClearCache()
        {
            PORTAL_Discogs_ImageManager_clearCache(instance);
        }
    }
}
