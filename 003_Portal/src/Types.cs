using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The portal types
    /// </summary>
    public class Types
    {
        public Types()
        {
        }

        #region Booleans
        public static int PORTAL_FALSE = 0;
        public static int PORTAL_TRUE = 1;
        #endregion

        #region Functions
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int PORTAL_CallbackFunc(IntPtr pUserData, IntPtr pData);
        #endregion

        /// <summary>
        ///  The params 
        /// </summary>
        public enum Param
        {
            ParamLoginUsername = 0,
            ParamLoginPassword = 1,
            ParamLoginHostURI = 2,

            ParamAppName = 10,
            ParamAppVersion = 11,
            ParamAppKey = 12,

            ParamOAuthClientID = 100,
            ParamOAuthClientSecret = 101,
            ParamOAuthParamCallbackURL = 102,
            ParamOAuthParamScope = 103,

            ParamProductKey = 1000,

            ParamFeatureFileSystemConnect = 10000
        };


        // Async helpers
        public class PortalCallbackEventArgs : EventArgs
        {
            public PortalCallbackEventArgs(CallbackData _data)
            {
                Data = _data;
                Result = true;
            }

            public bool Result { get; set; }
            public CallbackData Data { get; set; }
        }
        
        public enum ERROR_TYPE
        {
            PORTAL_NOERROR = 0,         // No error
            INTERNAL,                   // Internal error in portal layer, errortype will also show the generic C++ exception message
            CREATING_PORTAL,            // Error while creating specified portal
            LOGIN_FAILED,               // Login failed
            OAUTH_DEVELOPERKEY_MISSING, // The OAuth developer key is missing, set using PORTAL_SetParam()
            OAUTH_CALLBACK_URL_MISSING, // The OAuth callback url is missing, set using PORTAL_SetParam()
            OAUTH_REQUEST_FAILED,       // The OAuth request failed
            OAUTH_AUTHORIZE_FAILED,     // The OAuth authorization failed
            REQUEST_FAILED,             // Call to a method failed
        };
 

    }
}
