/*
 * One folder of the output folder preview: its name and its subfolders.
 */
using System.Collections.Generic;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Builds a tree of named nodes; the two-argument constructors chain through the one-argument
    /// one, so new TreeFolderItem("a", "b") gives "a" holding one subfolder "b".
    /// </summary>
    public class TreeFolderItem
    {
        public TreeFolderItem(string text)
        {
            Text = text;
            Folders = new List<TreeFolderItem>();
        }

        public TreeFolderItem(string text, TreeFolderItem child) : this(text)
        {
            Folders.Add(child);
        }

        public TreeFolderItem(string text, string childText) : this(text, new TreeFolderItem(childText))
        {
        }

        public string Text { get; }

        /// <summary>
        /// Every constructor creates this list, so it is never null, and callers can add further
        /// subfolders to it after construction.
        /// </summary>
        public List<TreeFolderItem> Folders { get; }
    }
}
