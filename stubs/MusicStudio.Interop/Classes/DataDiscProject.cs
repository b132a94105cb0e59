// Stand-in for the maker's MusicStudio.Interop library: DataDiscProject, a data disc to burn from finished files.
using System;
using System.Collections.Generic;
using System.Linq;
using Adav2.Interop;

namespace MusicStudio.Interop.Classes
{
    public class DataDiscProject : Adav2.Interop.DataDiscProject, IDisposable
    {
        private readonly Dictionary<string, Folder> folders = new Dictionary<string, Folder>();

        /// <summary>
        /// Adds a finished file (despite the name) at its '/'-separated path on the disc, creating each folder once.
        /// </summary>
        public void AddFileFromAudioSource(Peru.Uri source, string pathOnDisc)
        {
            string[] parts = pathOnDisc.Split('/').Where(p => p.Length > 0 && p != ".").ToArray();
            Folder folder = VirtualDisc.RootFolder;
            string key = "";
            for (int i = 0; i < parts.Length - 1; i++)
            {
                key += "/" + parts[i];
                Folder sub;
                if (!folders.TryGetValue(key, out sub))
                {
                    sub = folder.CreateFolder(parts[i]);
                    folders.Add(key, sub);
                }
                folder = sub;
            }
            folder.AddFile(Peru.Pathes.UriToNativePath(source), parts[parts.Length - 1]);
        }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
