// Stand-in for the maker's Peru library: ValueStore, settings under "registry:HKEY_CURRENT_USER/<path>",
// kept in one file per path under $XDG_CONFIG_HOME (or ~/.config); sub-stores are key prefixes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Peru
{
    public class ValueStore : BaseObject
    {
        private const string RegistryPrefix = "registry:HKEY_CURRENT_USER/";

        public enum Access
        {
            FULL_ACCESS,
            ReadWrite = FULL_ACCESS
        }

        private readonly string file;
        private readonly string prefix;
        private readonly SortedDictionary<string, string> values;

        private ValueStore(string file, string prefix, SortedDictionary<string, string> values) : base(IntPtr.Zero)
        {
            this.file = file;
            this.prefix = prefix;
            this.values = values;
        }

        public static ValueStore CreateValueStore(Uri uri, Access access)
        {
            string text = uri == null ? string.Empty : uri.ToString();
            if (!text.StartsWith(RegistryPrefix, StringComparison.OrdinalIgnoreCase) || text.Length == RegistryPrefix.Length)
                return null;
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (string.IsNullOrEmpty(config))
                config = global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
            string name = string.Join("_", text.Substring(RegistryPrefix.Length).Split(global::System.IO.Path.GetInvalidFileNameChars().Concat(new[] { ' ' }).ToArray()));
            string file = global::System.IO.Path.Combine(config, "peru-valuestores", name + ".ini");
            SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            try
            {
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            values[unescape(line.Substring(0, eq))] = unescape(line.Substring(eq + 1));
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            return new ValueStore(file, string.Empty, values);
        }

        private static string escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
        }

        private static string unescape(string s)
        {
            return s.Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\e", "=").Replace("\u0001", "\\");
        }

        public ValueStore OpenSubStore(string name, Access access)
        {
            return new ValueStore(file, prefix + name + "\\", values);
        }

        private string load(string name)
        {
            string value;
            lock (values)
                return values.TryGetValue(prefix + name, out value) ? value : null;
        }

        private void store(string name, string value)
        {
            lock (values)
                values[prefix + name] = value ?? string.Empty;
        }

        public string LoadString(string name, string defaultValue)
        {
            return load(name) ?? defaultValue;
        }

        public bool LoadBool(string name, bool defaultValue)
        {
            string value = load(name);
            return value == null ? defaultValue : value == "1";
        }

        public int LoadInt(string name, int defaultValue)
        {
            int result;
            return int.TryParse(load(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public double LoadDouble(string name, double defaultValue)
        {
            double result;
            return double.TryParse(load(name), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public void StoreString(string name, string value)
        {
            store(name, value);
        }

        public void StoreBool(string name, bool value)
        {
            store(name, value ? "1" : "0");
        }

        public void StoreInt(string name, int value)
        {
            store(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void StoreDouble(string name, double value)
        {
            store(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public override void Dispose()
        {
            if (!IsDisposed)
            {
                try
                {
                    Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(file));
                    lock (values)
                        File.WriteAllLines(file, values.Select(v => escape(v.Key) + "=" + escape(v.Value)));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            base.Dispose();
        }
    }
}
