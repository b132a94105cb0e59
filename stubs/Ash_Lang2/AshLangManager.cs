// Stand-in for the maker's Ash_Lang2 library: AshLangManager, the registered language modules and the current language.
using System;
using System.Collections.Generic;
using LangID2.Interop;

namespace Ash_Lang2
{
    public static class AshLangManager
    {
        private static readonly List<KeyValuePair<string, string>> modules = new List<KeyValuePair<string, string>>();
        private static LanguageID currentLanguage;

        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Registers the language module <paramref name="module"/> found in the folder given as URI text.
        /// </summary>
        public static void AddEx(string languageFolderUri, string module)
        {
            modules.Add(new KeyValuePair<string, string>(languageFolderUri, module));
        }

        public static LanguageID CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                bool changed = currentLanguage?.FullID != value?.FullID;
                currentLanguage = value;
                if (changed)
                    LanguageChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
