// Stand-in for the maker's Peru library: FileTypesManager, the operating system's file associations (none here).
using System;

namespace Peru
{
    public static class FileTypesManager
    {
        public static FileType GetFileTypeFromExtension(string extension)
        {
            return null;
        }
    }

    public class FileType : IDisposable
    {
        public Uri AssociatedApplicationUri { get; }
        public string AssociatedApplicationName { get; }
        public string DisplayName { get; }

        public void Dispose()
        {
        }
    }
}
