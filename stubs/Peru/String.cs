// Stand-in for the maker's Peru library: String, a native core UTF-16 string object.
using System;
using System.Runtime.InteropServices;

namespace Peru
{
    public class String : BaseObject
    {
        public String(IntPtr instance) : base(instance)
        {
        }

        public override string ToString()
        {
            if (instance == IntPtr.Zero)
                return string.Empty;
            IntPtr text = Native.PERU_String_GetText(instance);
            if (text == IntPtr.Zero)
                return string.Empty;
            return Marshal.PtrToStringUni(text, Native.PERU_String_GetLength(instance));
        }
    }
}
