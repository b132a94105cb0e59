// Stand-in for the maker's LangID2 library: LanguageID, a language named by its full id ("en-us").
using System.Globalization;

namespace LangID2.Interop
{
    public class LanguageID
    {
        public LanguageID(string fullId)
        {
            FullID = (fullId ?? string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The user interface language of this system; FullID is "" when the system names none.
        /// </summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }

        public string FullID { get; }
    }
}
