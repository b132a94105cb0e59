/*
 * Holds the playlist formats the program can write, built once at start-up.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MusicStudio.Interfaces;
using MusicStudio.PlaylistExtensions;

namespace MusicStudio.Classes
{
    public static class PlaylistExtensionFactory
    {
        /// <summary>
        /// Starts empty, so Extensions returns no formats until Init has run.
        /// </summary>
        private static List<IExtension> extensions = new List<IExtension>();

        public static void Init()
        {
            // Assigns a new list instead of adding to the old one, so calling Init again still
            // gives six formats without duplicates.
            extensions = new List<IExtension>
            {
                new CueExtension(),
                new M3U8Extension(),
                new M3UExtension(),
                new PLSExtension(),
                new WPLExtension(),
                new XSPFExtension()
            };
        }

        public static ReadOnlyCollection<IExtension> Extensions
        {
            // The read-only wrapper is over the list held at the time of the call, so one taken
            // before Init stays empty.
            get { return extensions.AsReadOnly(); }
        }
    }
}
