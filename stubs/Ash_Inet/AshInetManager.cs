// Stand-in for the maker's Ash_Inet library: AshInetManager, the maker's web pages and report service. No address
// of them is known here, so nothing is opened or sent, and a purchase ("buynow") is refused.
using System.Diagnostics;

namespace Ash_Inet
{
    public static class AshInetManager
    {
        public static void OpenWebTargetInBrowser2(string target, string posParam)
        {
            Trace.TraceWarning("Ash_Inet: web target '" + target + "' (" + posParam + ") is not available" + (target == "buynow" ? "; purchase refused" : ""));
        }

        public static void OpenWebTargetInBrowser(string target)
        {
            OpenWebTargetInBrowser2(target, string.Empty);
        }

        public static void SendReport(bool bOption1, bool bOption2)
        {
            Trace.TraceWarning("Ash_Inet: the report service (" + bOption1 + ", " + bOption2 + ") is not available");
        }
    }
}
