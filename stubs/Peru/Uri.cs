// Stand-in for the maker's Peru library: Uri, a managed URI text ("file:///abs/path" for local files).
using System;
using System.IO;
using System.Linq;

namespace Peru
{
    public class Uri : BaseObject
    {
        private const string FileScheme = "file://";
        private string text;

        public Uri(string text) : base(IntPtr.Zero)
        {
            if (string.IsNullOrEmpty(text))
                this.text = string.Empty;
            else if (text.StartsWith("/"))
                this.text = FromNativePath(text);
            else
                this.text = text;
        }

        public Uri(string scheme, string path, string user, string password, string host, string query, string fragment)
            : base(IntPtr.Zero)
        {
            text = scheme + ":" + path;
        }

        internal static string FromNativePath(string path)
        {
            string full = global::System.IO.Path.GetFullPath(path.Replace('\\', '/'));
            if ((path.EndsWith("/") || path.EndsWith("\\")) && !full.EndsWith("/"))
                full += "/";
            return FileScheme + string.Join("/", full.Split('/').Select(global::System.Uri.EscapeDataString));
        }

        public override string ToString()
        {
            return text;
        }

        public bool IsEmpty
        {
            get { return IsDisposed || text.Length == 0; }
        }

        private bool IsFile
        {
            get { return text.StartsWith(FileScheme, StringComparison.OrdinalIgnoreCase); }
        }

        public string Path
        {
            get
            {
                if (!IsFile)
                {
                    int colon = text.IndexOf(':');
                    return colon < 0 ? text : text.Substring(colon + 1);
                }
                return global::System.Uri.UnescapeDataString(text.Substring(FileScheme.Length));
            }
        }

        public bool IsFolder
        {
            get { return text.EndsWith("/") || (IsFile && Directory.Exists(Path)); }
        }

        private string LastSegment
        {
            get
            {
                string p = Path.TrimEnd('/');
                return p.Substring(p.LastIndexOf('/') + 1);
            }
        }

        public string Filename
        {
            get { return LastSegment; }
        }

        public bool HasFileExtension
        {
            get { return FileExtension.Length > 0; }
        }

        public string FileExtension
        {
            get
            {
                if (text.EndsWith("/"))
                    return string.Empty;
                string name = LastSegment;
                int dot = name.LastIndexOf('.');
                return dot <= 0 ? string.Empty : name.Substring(dot);
            }
        }

        public Uri ParentFolderURI
        {
            get
            {
                string t = text.TrimEnd('/');
                int slash = t.LastIndexOf('/');
                if (slash < 0 || (IsFile && slash < FileScheme.Length))
                    return null;
                return new Uri(t.Substring(0, slash + 1));
            }
        }

        public Uri FolderURI
        {
            get { return IsFolder ? new Uri(text.EndsWith("/") ? text : text + "/") : ParentFolderURI; }
        }

        public void MakeRelative(Uri root)
        {
            string from = root.IsFolder ? root.ToString() : root.ParentFolderURI.ToString();
            string[] a = from.TrimEnd('/').Split('/');
            string[] b = text.Split('/');
            int common = 0;
            while (common < a.Length && common < b.Length - 1 && a[common] == b[common])
                common++;
            text = string.Concat(Enumerable.Repeat("../", a.Length - common)) + string.Join("/", b.Skip(common));
        }
    }
}
