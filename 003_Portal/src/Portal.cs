/*
 * Wraps one native portal and routes its native callbacks to a managed Callback event. The
 * constructor hands the native side a static delegate plus a COM IUnknown pointer to this object;
 * when native code calls back, the static method turns that pointer back into the Portal and
 * raises the event. Other members forward parameters, login and file-system creation to the native
 * library and convert returned strings through Utils, which also frees them. Dispose must run to
 * unregister the callback and drop the extra reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The interop portal class
    /// </summary>
    public class Portal : Peru.BaseObject
    {
        /// <summary>
        /// IUnknown pointer for this object, given to native code as callback user data; it holds a
        /// COM reference that Dispose releases.
        /// </summary>
        IntPtr thisComFunctionPointer = new IntPtr();
        
        public Portal(IntPtr _Instance) : base(_Instance)
        {
            thisComFunctionPointer = Marshal.GetIUnknownForObject(this);
            // Registering in the constructor means every Portal, including each subclass built by
            // PortalManager, is wired for callbacks as soon as it exists.
            PORTAL_PortalSetCallback(_Instance, m_PORTAL_Callback, thisComFunctionPointer);
        }

        public override void Dispose()
        {
            // The callback is cleared before the reference is released, so native code cannot call
            // back with a pointer to a released object.
            PORTAL_PortalSetCallback(Instance, null, new IntPtr());
            Marshal.Release(thisComFunctionPointer);
            base.Dispose();
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_PortalGetName(IntPtr instance);
        
        /// <summary>
        ///  Gets the name of the portal
        /// </summary>
        public string Name
        {
            get { return Utils.getStringFromIntPtr(PORTAL_PortalGetName(instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int PORTAL_PortalClearCache(IntPtr instance);
        
        public void ClearCache()
        {
            PORTAL_PortalClearCache(instance);
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int PORTAL_PortalSetParam(IntPtr instance, int nName,
        [MarshalAs(UnmanagedType.LPWStr)] String sValue);
        
        public bool SetParam(Types.Param name, string value)
        {
            // Only a native return of PORTAL_TRUE (1) counts as success; any other value gives
            // false.
            return PORTAL_PortalSetParam(Instance, (int)name, value) == Types.PORTAL_TRUE;
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_PortalGetParam(IntPtr instance,
        Int32 nName,
        [MarshalAs(UnmanagedType.LPWStr)] String sValue);

        
        public string GetParam(Types.Param name, string defaultValue)
        {
            // defaultValue is passed through to the native side, which decides what string comes
            // back.
            return Utils.getStringFromIntPtr(PORTAL_PortalGetParam(Instance, (int)name, defaultValue));
        }

        /// <summary>
        ///  Gets the URI of the portal
        /// </summary>
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_PortalGetURI(IntPtr instance);
        
        public Peru.Uri URI
        {
            get { return new Peru.Uri(Utils.getStringFromIntPtr(PORTAL_PortalGetURI(instance)));}
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int PORTAL_PortalLogin(IntPtr instance, IntPtr pParentWindow);

        public bool Login(IntPtr parentWindow)
        {
            return PORTAL_PortalLogin(Instance, parentWindow) == Types.PORTAL_TRUE;
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_PortalCreateFileSystem(IntPtr instance);
        
        public Peru.FileSystem CreateFileSystem()
        {
            return new Peru.FileSystem(PORTAL_PortalCreateFileSystem(Instance));
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int PORTAL_PortalSetCallback(IntPtr instance, Types.PORTAL_CallbackFunc callback, IntPtr pUserData);

        /// <summary>
        ///  Private callback from the interop layer
        /// </summary>
        private int PORTAL_Callback(IntPtr pData)
        {
            if (Callback != null)
            {
                Types.PortalCallbackEventArgs args = new Types.PortalCallbackEventArgs(new CallbackData(pData));

                Callback(this, args);

                // A handler signals its answer through Result, which starts true: true maps to 0
                // and false to 1; with no handler attached the method also returns 0.
                return args.Result ? 0 : 1;
            }

            return 0;
        }

        /// <summary>
        /// The static callback method. The UserData has always to be an instance of Portal!
        /// </summary>
        public static int PORTAL_CallbackStatic(IntPtr pUserData, IntPtr pData)
        {
            // Convert the pUserData to a valid instance
            Portal cb = (Portal)Marshal.GetTypedObjectForIUnknown(pUserData, typeof(Portal));
            return cb.PORTAL_Callback(pData);
        }
        
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable for the
        /// life of the process.
        /// </summary>
        protected static Types.PORTAL_CallbackFunc m_PORTAL_Callback = delegate(IntPtr userData, IntPtr pData)
        {
            return PORTAL_CallbackStatic(userData, pData);
        };

        /// <summary>
        /// The event when a callback should be issued
        /// </summary>
        public event EventHandler<Types.PortalCallbackEventArgs> Callback;
    }
}
