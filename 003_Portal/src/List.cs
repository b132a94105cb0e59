/*
 * Base wrapper for a native list: Count and GetItemAt each call straight into the native library,
 * and subclasses such as AlbumList turn the returned items into typed objects.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The interop list class
    /// </summary>
    public class List : Peru.BaseObject
    {
        public List(IntPtr _instance) : base(_instance)
        {

        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int32 PORTAL_ListGetCount(IntPtr instance);

        /// <summary>
        ///  Gets the number of items in the list
        /// </summary>
        public int Count
        {
            get { return PORTAL_ListGetCount(Instance); }
        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_ListGetAt(IntPtr instance, Int32 index);
        
        /// <summary>
        /// No range check is made here; the index goes straight to native code and the returned
        /// pointer is wrapped as is, so callers bound it by Count.
        /// </summary>
        public ListItem GetItemAt(int i)
        {
            return new ListItem(PORTAL_ListGetAt(Instance, i));
        }
    }
}
