// Stand-in for the maker's Ash_Inet library: AshInetManager, the maker's web pages. No address of them is known
// here, so nothing is opened, and a purchase ("buynow") is refused.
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
    }
}
