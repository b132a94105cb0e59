// Stand-in for the maker's Common library: AboutDialog, of which the program uses only the legal link kinds.
namespace Common
{
    public class AboutDialog
    {
        public enum LinkType
        {
            EULA,
            PrivacyPolicy
        }
    }
}
