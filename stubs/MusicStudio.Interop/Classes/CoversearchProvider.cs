// Stand-in for the maker's MusicStudio.Interop library: CoversearchProvider, a web site the drag-and-drop cover search
// offers for finding a cover.
namespace MusicStudio.Interop.Classes
{
    public class CoversearchProvider
    {
        public CoversearchProvider(string name, string searchUrl)
        {
            Name = name;
            SearchUrl = searchUrl;
        }

        public string Name { get; }

        /// <summary>
        /// The site's search address; %SEARCH% stands for the searched text.
        /// </summary>
        public string SearchUrl { get; }
    }
}
