/*
 * Wraps a native HTTP response handle and reads its body text and status code through portal.dll
 * exports.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Classes
{
    public class HttpResponse : Peru.BaseObject
    {
        public HttpResponse(IntPtr _instance)
            : base(_instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_HttpResponse_getResponseAsString", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_HttpResponse_getResponseAsString(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_HttpResponse_getHttpStatusCode", CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_HttpResponse_getHttpStatusCode(IntPtr instance);
        
        public string GetResponseAsString()
        {
            IntPtr response = PORTAL_HttpResponse_getResponseAsString(Instance);
            // A zero pointer from native gives an empty string rather than null, so callers of
            // GetResponseAsString need no null check.
            if (response == IntPtr.Zero)
            {
                return string.Empty;

            }

            return Utils.getStringFromIntPtr(response);
        }

        public int GetStatusCode()
        {
            // The status code is read from native on every call; nothing is cached in the wrapper.
            return PORTAL_HttpResponse_getHttpStatusCode(Instance);
        }
    }
}
