// Stand-in for the maker's Peru library: Utils, conversions between native values and managed ones.
using System;

namespace Peru
{
    public static class Utils
    {
        public static DateTime getDateTimeFromPeruTime(long t)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(t);
        }

        public static string getStringFromIntPtr(IntPtr s)
        {
            if (s == IntPtr.Zero)
                return string.Empty;
            using (String str = new String(s))
                return str.ToString();
        }

        public static void CleanupGlobalInstances()
        {
            System.DeleteAllCreatedTempFiles();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
