/*
 * Wraps a native track object exported by cuesheet_shared.dll, forwarding each member to a stdcall
 * export together with the handle the base class holds as instance. String properties send values
 * as UTF-16 and read them back as raw pointers. Each pointer is wrapped in Peru.String, converted
 * to a managed string and disposed, and a zero pointer yields null. Index times are addressed by
 * position, with IndexTimeCount giving how many there are. Only SetIndexTime reports the native
 * int result; property setters discard it.
 */
using System;
using System.Runtime.InteropServices;

namespace CueSheet.Interop
{
    public class CueSheetTrack : Peru.BaseObject
    {
        /// <summary>
        /// Every import below binds to this one library name, which is loaded on the first call, so
        /// a missing library shows up then as a DllNotFoundException rather than at construction.
        /// </summary>
        private const string DllName = "cuesheet_shared.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_create();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_getIndexCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern double cuesheet_shared_CueSheetTrack_getIndex(IntPtr instance, int nIndex);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setIndex(IntPtr instance, int nIndex, double fIndexTime);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern double cuesheet_shared_CueSheetTrack_getSourceStartTime(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setSourceStartTime(IntPtr instance, double fTime);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_getTitle(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setTitle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sTitle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_getAlbum(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sAlbum);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_getPerformer(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setPerformer(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sPerformer);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_getGenre(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setGenre(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sGenre);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_getDate(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setDate(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sDate);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetTrack_getSongwriter(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int cuesheet_shared_CueSheetTrack_setSongwriter(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sSongwriter);        

        /// <summary>
        /// Creates a new native track and passes its handle to the base constructor.
        /// </summary>
        public CueSheetTrack() : base(cuesheet_shared_CueSheetTrack_create()) { }

        /// <summary>
        /// Wraps a handle obtained elsewhere without creating a new native object.
        /// </summary>
        public CueSheetTrack(IntPtr instance) : base(instance) { }

        public int IndexTimeCount
        {
            get
            {
                // Read from native code on every access, so the value reflects changes made
                // through any wrapper of the same handle.
                return cuesheet_shared_CueSheetTrack_getIndexCount(instance);
            }
        }

        public double GetIndexTime(int index)
        {
            return cuesheet_shared_CueSheetTrack_getIndex(instance, index);
        }

        public bool SetIndexTime(int index, double value)
        {
            // Only a return of exactly 1 counts as success; for example, 0 or -1 both give false.
            return cuesheet_shared_CueSheetTrack_setIndex(instance, index, value) == 1;
        }

        public double SourceStartTime
        {
            get
            {
                return cuesheet_shared_CueSheetTrack_getSourceStartTime(instance);
            }
            set
            {
                // The native status is dropped, so a rejected value is not reported to the caller.
                cuesheet_shared_CueSheetTrack_setSourceStartTime(instance, value);
            }
        }

        public string Title
        {
            get
            {
                // For a track with no title, the native call returns IntPtr.Zero and the getter
                // returns null instead of an empty string.
                var strInstance = cuesheet_shared_CueSheetTrack_getTitle(instance);

                if (strInstance == IntPtr.Zero)
                    return null;

                // The using block disposes the wrapper right after conversion, even if ToString
                // throws.
                using (var str = new Peru.String(strInstance))
                    return str.ToString();
            }
            set
            {
                // Assigning null sends a null pointer, and how that is treated is up to the native
                // side.
                cuesheet_shared_CueSheetTrack_setTitle(instance, value);
            }
        }

        public string Album
        {
            get
            {
                // Same pointer-to-string steps as Title: a zero pointer gives null, and any other
                // pointer is wrapped, converted and disposed.
                var strInstance = cuesheet_shared_CueSheetTrack_getAlbum(instance);

                if (strInstance == IntPtr.Zero)
                    return null;

                using (var str = new Peru.String(strInstance))
                    return str.ToString();
            }
            set
            {
                // The int result is ignored here too, as in every string setter in this class.
                cuesheet_shared_CueSheetTrack_setAlbum(instance, value);
            }
        }

        public string Performer
        {
            get
            {
                // Follows the Title pattern: null for a zero pointer, and otherwise a converted
                // copy.
                var strInstance = cuesheet_shared_CueSheetTrack_getPerformer(instance);

                if (strInstance == IntPtr.Zero)
                    return null;

                using (var str = new Peru.String(strInstance))
                    return str.ToString();
            }
            set
            {
                cuesheet_shared_CueSheetTrack_setPerformer(instance, value);
            }
        }

        public string Genre
        {
            get
            {
                // Same zero check and wrap-and-dispose steps as the other string getters.
                var strInstance = cuesheet_shared_CueSheetTrack_getGenre(instance);

                if (strInstance == IntPtr.Zero)
                    return null;

                using (var str = new Peru.String(strInstance))
                    return str.ToString();
            }
            set
            {
                cuesheet_shared_CueSheetTrack_setGenre(instance, value);
            }
        }

        public string Date
        {
            get
            {
                // Date comes back as whatever text the native side stores, with no parsing into a
                // date type.
                var strInstance = cuesheet_shared_CueSheetTrack_getDate(instance);

                if (strInstance == IntPtr.Zero)
                    return null;

                using (var str = new Peru.String(strInstance))
                    return str.ToString();
            }
            set
            {
                // The text is passed through unvalidated, so any string is accepted on the managed
                // side.
                cuesheet_shared_CueSheetTrack_setDate(instance, value);
            }
        }

        public string Songwriter
        {
            get
            {
                // Last of the string getters, using the same steps: null on a zero pointer, and
                // otherwise a disposed Peru.String wrapper.
                var strInstance = cuesheet_shared_CueSheetTrack_getSongwriter(instance);

                if (strInstance == IntPtr.Zero)
                    return null;

                using (var str = new Peru.String(strInstance))
                    return str.ToString();
            }
            set
            {
                cuesheet_shared_CueSheetTrack_setSongwriter(instance, value);
            }
        }
    }
}
