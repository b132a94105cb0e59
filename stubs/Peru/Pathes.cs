// Stand-in for the maker's Peru library: Pathes, conversions between native paths and Peru URIs.
using System.Text.RegularExpressions;

namespace Peru
{
    public static class Pathes
    {
        public static Uri NativePathToUri(string pathOrUri)
        {
            if (string.IsNullOrEmpty(pathOrUri))
                return new Uri(pathOrUri);
            if (Regex.IsMatch(pathOrUri, "^[A-Za-z][A-Za-z0-9+.-]+:"))
                return new Uri(pathOrUri);
            return new Uri(Uri.FromNativePath(pathOrUri));
        }

        public static string UriToNativePath(Uri uri)
        {
            return uri == null ? string.Empty : uri.Path;
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return uri.ParentFolderURI;
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            string name = uri.Filename;
            return name.Substring(0, name.Length - uri.FileExtension.Length);
        }
    }
}
