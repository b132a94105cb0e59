/*
 * One web site of the drag-and-drop cover search, as its dialog lists it: the name, and the site's
 * search opened in the browser for a text. The sites come from the audio engine's list.
 */
using System;
using System.Diagnostics;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class DragDropCoverSearchProvider
    {
        /// <summary>
        /// The site's search address with %SEARCH% for the text; null for a sample row.
        /// </summary>
        private readonly string m_sSearchUrl;

        public DragDropCoverSearchProvider(string sName)
        {
            Name = sName;
        }

        public DragDropCoverSearchProvider(CoversearchProvider provider) : this(provider.Name)
        {
            m_sSearchUrl = provider.SearchUrl;
        }

        public string Name { get; }

        public void OpenSearch(string sSearchText)
        {
            if (string.IsNullOrEmpty(m_sSearchUrl))
                return;
            Process.Start(m_sSearchUrl.Replace("%SEARCH%", Uri.EscapeDataString(sSearchText ?? "")));
        }
    }
}
