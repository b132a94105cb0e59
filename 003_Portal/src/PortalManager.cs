/*
 * Static entry point to the native portal library. The static constructor calls PORTAL_Init once
 * before any static member is first used, then the create methods obtain a native portal by index,
 * URI or name and pass the handle to createExplicitPortal, which probes its kind and wraps it in
 * the matching Portal subclass. Error state is read afterwards through LastErrorCode,
 * LastErrorMessage and LastErrorType, which query the native side on each access.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    /// Summary description for PortalManager.
    /// </summary>
    public class PortalManager
    {
        /// <summary>
        /// Runs the native initialisation the first time the type is touched; the return value is
        /// ignored, so a failed init raises nothing here.
        /// </summary>
        static PortalManager()
        {
	        PORTAL_Init();
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_Init();

        /// <summary>
        /// Empty finalizer; the class holds no instance state, as all its members are static.
        /// </summary>
        ~PortalManager()
        {

        }
        
        #region Portal functions
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_GetPortalCount();
        
        /// <summary>
        /// Queried from the native library on every read.
        /// </summary>
        public static int Count
        {
            get { return PORTAL_GetPortalCount(); }
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void PORTAL_SetProductNumber([MarshalAs(UnmanagedType.LPWStr)] String sProductNumber);
        
        /// <summary>
        /// Forwards the product number string to the native library, marshalled as UTF-16 (LPWStr).
        /// </summary>
        public static void SetProductNumber(string productNumber)
        {
            PORTAL_SetProductNumber(productNumber);
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_CreatePortal(Int32 nIndex);
        
        /// <summary>
        /// The index goes to native code unchecked, and the returned handle is classified and
        /// wrapped by createExplicitPortal.
        /// </summary>
        public static Portal CreatePortal(Int32 index)
        {
            return createExplicitPortal(PORTAL_CreatePortal(index));
        }
        #endregion

        #region  Portal functions by uri or name
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_CreatePortalByURI([MarshalAs(UnmanagedType.LPWStr)] String sUri);

        public static Portal CreatePortalByURI(String uri)
        {
            return createExplicitPortal(PORTAL_CreatePortalByURI(uri));
        }
        #endregion
        
        #region Portal functions by uri or name
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_CreatePortalByName([MarshalAs(UnmanagedType.LPWStr)] String sName);

        public static Portal CreatePortalByName(String name)
        {
            return createExplicitPortal(PORTAL_CreatePortalByName(name));
        }
        #endregion

        #region Language functions
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_SetLanguagePath([MarshalAs(UnmanagedType.LPWStr)] String sUri);

        public static bool SetLanguagePath(string uri)
        {
            int result = PORTAL_SetLanguagePath(uri);
            
            // Success only when the native call returns PORTAL_TRUE (1); both language setters
            // follow the same rule.
            return result == Types.PORTAL_TRUE;
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_SetLanguage([MarshalAs(UnmanagedType.LPWStr)] String sLanguageID);

        
        /// <summary>
        /// Switches the language for the interop layer
        /// </summary>
        public static bool SetLanguage(String languageId)
        {
            int result = PORTAL_SetLanguage(languageId);
            
            return result == Types.PORTAL_TRUE;
        }
        #endregion

        #region Error functions
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_GetLastErrorCode();

        /// <summary>
        /// Cast without range check, so a code outside ERROR_TYPE yields an unnamed enum value.
        /// </summary>
        public static Types.ERROR_TYPE LastErrorCode
        {
            get { return (Types.ERROR_TYPE)PORTAL_GetLastErrorCode(); }
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_GetLastErrorMessage();

        public static String LastErrorMessage
        {
            // Utils copies the native string and releases it, so each access makes a new native
            // call and a new managed string.
            get { return Utils.getStringFromIntPtr(PORTAL_GetLastErrorMessage()); }
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_GetLastErrorType();

        public static String LastErrorType
        {
            get { return Utils.getStringFromIntPtr(PORTAL_GetLastErrorType()); }
        }
        #endregion

        #region Internal creation
        /// <summary>
        /// Internal function to get which derived portal to create
        /// </summary>
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_FreeDB_isFreeDBPortal(IntPtr instance);

        /// <summary>
        /// Each probe returns PORTAL_TRUE when the handle belongs to that portal kind;
        /// createExplicitPortal calls them in order.
        /// </summary>
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_Discogs_isDiscogsPortal(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_Facebook_isFacebookPortal(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_Picasa_isPicasaPortal(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_AshFormPost_isAshFormPostPortal(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_Youtube_isYoutubePostPortal(IntPtr instance);
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_Dailymotion_isDailymotionPortal(IntPtr instance);
        
        /// <summary>
        /// Tests the handle against each known portal kind in a fixed order and returns the first
        /// match, wrapped in that subclass; e.g. if the FreeDB, Discogs and Facebook probes return
        /// 0 and the Picasa probe returns 1, a Picasa.Picasa is returned and the remaining probes
        /// are never called. Each wrapper constructor goes through the Portal constructor, so
        /// callback registration happens for every kind.
        /// </summary>
        private static Portal createExplicitPortal(IntPtr instance)
        {
            if (PORTAL_FreeDB_isFreeDBPortal(instance) == Types.PORTAL_TRUE)
                return new FreeDB.FreeDB(instance);
            else if (PORTAL_Discogs_isDiscogsPortal(instance) == Types.PORTAL_TRUE)
                return new Discogs.Discogs(instance);
            else if (PORTAL_Facebook_isFacebookPortal(instance) == Types.PORTAL_TRUE)
                return new Facebook.Facebook(instance);
            else if (PORTAL_Picasa_isPicasaPortal(instance) == Types.PORTAL_TRUE)
                return new Picasa.Picasa(instance);
            else if (PORTAL_AshFormPost_isAshFormPostPortal(instance) == Types.PORTAL_TRUE)
                return new Ashupload.Ashupload(instance);
            else if (PORTAL_Youtube_isYoutubePostPortal(instance) == Types.PORTAL_TRUE)
                return new Youtube.Youtube(instance);
            else if (PORTAL_Dailymotion_isDailymotionPortal(instance) == Types.PORTAL_TRUE)
                return new Dailymotion.Dailymotion(instance);
            
            // Fallback when no probe matches: a plain Portal around the same handle, usable
            // through the base members.
            return new Portal(instance);
        }
        
        #endregion
    }
}
