// Stand-in for the maker's Peru library: System, file operations on Peru URIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peru
{
    public static class System
    {
        public delegate bool CopyFileProgressCallback(long position, long maxBytes);

        public enum UserFilesFolderTypes
        {
            Music
        }

        private static readonly List<string> createdTempFiles = new List<string>();

        private static string native(Uri uri)
        {
            return Pathes.UriToNativePath(uri);
        }

        public static bool FileExists(Uri uri)
        {
            string path = native(uri);
            return File.Exists(path) || Directory.Exists(path);
        }

        public static bool FolderExists(Uri uri)
        {
            return Directory.Exists(native(uri));
        }

        public static void CreateFolder(Uri uri, bool unused)
        {
            try { Directory.CreateDirectory(native(uri)); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static void DeleteFile(Uri uri)
        {
            try { File.Delete(native(uri)); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static void DeleteFileToRecycleBin(Uri uri)
        {
            string path = native(uri);
            string home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(home))
                home = global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share");
            string trash = global::System.IO.Path.Combine(home, "Trash");
            try
            {
                string name = global::System.IO.Path.GetFileName(path);
                string target = global::System.IO.Path.Combine(trash, "files", name);
                for (int i = 1; File.Exists(target); i++)
                    target = global::System.IO.Path.Combine(trash, "files", i + "." + name);
                Directory.CreateDirectory(global::System.IO.Path.Combine(trash, "info"));
                Directory.CreateDirectory(global::System.IO.Path.Combine(trash, "files"));
                File.WriteAllText(global::System.IO.Path.Combine(trash, "info", global::System.IO.Path.GetFileName(target) + ".trashinfo"),
                    "[Trash Info]\nPath=" + path + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\n");
                MoveFile(uri, Pathes.NativePathToUri(target), false);
            }
            catch (Exception)
            {
                DeleteFile(uri);
            }
        }

        public static void MoveFile(Uri from, Uri to, bool overwrite)
        {
            MoveFile(from, to, overwrite, null);
        }

        public static void MoveFile(Uri from, Uri to, bool overwrite, CopyFileProgressCallback cb)
        {
            string source = native(from);
            string target = native(to);
            if (File.Exists(target))
            {
                if (!overwrite)
                    throw new IOException("Target file exists: " + target);
                File.Delete(target);
            }
            try
            {
                File.Move(source, target);
                if (cb != null)
                {
                    long size = new FileInfo(target).Length;
                    cb(size, size);
                }
                return;
            }
            catch (IOException) when (File.Exists(source) && !File.Exists(target))
            {
                // another file system: copy, then delete the source
            }
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = File.Create(target))
            {
                byte[] buffer = new byte[1 << 16];
                long total = input.Length, done = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    if (cb != null && !cb(done, total))
                    {
                        output.Close();
                        File.Delete(target);
                        return;
                    }
                }
            }
            File.Delete(source);
        }

        public static long GetFileSize(Uri uri)
        {
            FileInfo info = new FileInfo(native(uri));
            return info.Exists ? info.Length : 0;
        }

        public static Uri CreateTempFile(string prefix, string extension)
        {
            string path = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllBytes(path, new byte[0]);
            lock (createdTempFiles)
                createdTempFiles.Add(path);
            return Pathes.NativePathToUri(path);
        }

        public static void DeleteAllCreatedTempFiles()
        {
            lock (createdTempFiles)
            {
                foreach (string path in createdTempFiles)
                {
                    try { File.Delete(path); }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
                createdTempFiles.Clear();
            }
        }

        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            string music = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");
            if (string.IsNullOrEmpty(music))
                music = global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music");
            return Pathes.NativePathToUri(music + "/");
        }

        private static readonly char[] invalidFilenameChars = "<>:\"/\\|?*".ToCharArray();

        public static string FixInvalidCharsInFilename(string name, string replacement)
        {
            return fix(name, replacement, invalidFilenameChars);
        }

        public static string FixInvalidCharsInPath(string path, string replacement, bool allowSeparators)
        {
            return fix(path, replacement, allowSeparators ? "<>:\"|?*".ToCharArray() : invalidFilenameChars);
        }

        private static string fix(string text, string replacement, char[] invalid)
        {
            if (text == null)
                return null;
            return string.Concat(text.Select(c => invalid.Contains(c) || char.IsControl(c) ? replacement : c.ToString()));
        }

        public static bool IsWinXP()
        {
            return false;
        }
    }
}
