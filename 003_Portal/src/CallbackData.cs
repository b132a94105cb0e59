/*
 * Read-only view over the data pointer the native layer passes to a portal callback, exposing its
 * kind, text message and byte counters through one native getter per property. The constructor
 * clears OwnsInstance because the object only borrows the pointer for the length of the callback.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The interop callback data class
    /// </summary>
    public class CallbackData : Peru.BaseObject
    {
        /// <summary>
        /// Values must match the integers the native getter returns; StatusText carries text in
        /// Message and the progress kinds carry byte counts.
        /// </summary>
        public enum CallbackType
        {
            StatusText = 0, // message contains the status text
            ProgressDownload = 1, // message contains the downloaded/uploaded bytes
            ProgressUpload = 2,
        };

        public CallbackData(IntPtr _instance) : base(_instance)
        {
            OwnsInstance = false;
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_CallbackDataGetType(IntPtr instance);

        public CallbackType Type
        {
            // The cast does not check range, so an unknown native value becomes an unnamed
            // CallbackType value rather than an error.
            get { return (CallbackType)(PORTAL_CallbackDataGetType(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_CallbackDataGetMessage(IntPtr instance);
        
        public string Message
        {
            get { return Utils.getStringFromIntPtr(PORTAL_CallbackDataGetMessage(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_CallbackDataGetTotalBytes(IntPtr instance);
        
        public Int64 TotalBytes
        {
            get { return PORTAL_CallbackDataGetTotalBytes(Instance); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_CallbackDataGetCurrentBytes(IntPtr instance);

        /// <summary>
        /// Together with TotalBytes this gives progress, e.g. 250 of 1000 bytes is 25 percent; each
        /// read queries the native object again.
        /// </summary>
        public Int64 CurrentBytes
        {
            get { return PORTAL_CallbackDataGetCurrentBytes(Instance); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_CallbackDataGetCurrentSpeed(IntPtr instance);

        public Int64 CurrentSpeed
        {
            get { return PORTAL_CallbackDataGetCurrentSpeed(Instance); }
        }
    }
}
