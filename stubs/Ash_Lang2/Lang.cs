// Stand-in for the maker's Ash_Lang2 library: Lang, the texts of the current language (no language packs ship, so every text is its default).
namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        public static string _(string key, string defaultText)
        {
            return defaultText;
        }
    }
}
