/*
 * Uploads a photo through a native export, passing the base class's Instance handle and a URI, and
 * wraps the returned pointer in an HttpResponse.
 */
using System;
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.Ashupload
{
	public class Ashupload : Portal
	{
		/// <summary>
		/// The URI is marshalled as a UTF-16 wide string.
		/// </summary>
		[DllImport("portal.dll", EntryPoint = "PORTAL_AshFormPost_uploadItem", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_AshFormPost_uploadItem (IntPtr instance, [MarshalAs (UnmanagedType.LPWStr)] string uri);

		public Ashupload (IntPtr instance) : base(instance)
		{
			
		}

		public HttpResponse UploadPhoto(string uri) {
			IntPtr response = PORTAL_AshFormPost_uploadItem(Instance, uri);
			// A null pointer means the native upload failed, so it raises PortalException rather
			// than wrapping an invalid handle.
			if (response == IntPtr.Zero) {
				throw new PortalException("could not upload photo");
			}
			return new HttpResponse (response);
		}
	}
}
