// Stand-in for the maker's Peru library: imports of the native object core libperu (stubs/native/peru).
using System;
using System.Runtime.InteropServices;

namespace Peru
{
    internal static class Native
    {
        public const string DllName = "peru";

        [DllImport(DllName)]
        public static extern void PERU_AddRef(IntPtr obj);

        [DllImport(DllName)]
        public static extern void PERU_Release(IntPtr obj);

        [DllImport(DllName)]
        public static extern IntPtr PERU_String_GetText(IntPtr str);

        [DllImport(DllName)]
        public static extern int PERU_String_GetLength(IntPtr str);

        [DllImport(DllName)]
        public static extern int PERU_Enum_HasMore(IntPtr en);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern IntPtr PERU_ValueStore_Create(string uri);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern IntPtr PERU_ValueStore_OpenSubStore(IntPtr store, string name);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern IntPtr PERU_ValueStore_Load(IntPtr store, string name);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern void PERU_ValueStore_Store(IntPtr store, string name, string value);

        [DllImport(DllName)]
        public static extern void PERU_ValueStore_Flush(IntPtr store);
    }
}
