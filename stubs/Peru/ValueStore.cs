// Stand-in for the maker's Peru library: ValueStore, settings kept by the native core (libperu) in a file per
// "registry:HKEY_CURRENT_USER/<path>" store, so native stand-ins given its handle share the same values.
using System;
using System.Globalization;

namespace Peru
{
    public class ValueStore : BaseObject
    {
        public enum Access
        {
            FULL_ACCESS,
            ReadWrite = FULL_ACCESS
        }

        private ValueStore(IntPtr instance) : base(instance)
        {
        }

        public static ValueStore CreateValueStore(Uri uri, Access access)
        {
            IntPtr handle = Native.PERU_ValueStore_Create(uri == null ? string.Empty : uri.ToString());
            return handle == IntPtr.Zero ? null : new ValueStore(handle);
        }

        public ValueStore OpenSubStore(string name, Access access)
        {
            IntPtr handle = Native.PERU_ValueStore_OpenSubStore(instance, name);
            return handle == IntPtr.Zero ? null : new ValueStore(handle);
        }

        private string load(string name)
        {
            IntPtr value = Native.PERU_ValueStore_Load(instance, name);
            return value == IntPtr.Zero ? null : Utils.getStringFromIntPtr(value);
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
            Native.PERU_ValueStore_Store(instance, name, value ?? string.Empty);
        }

        public void StoreBool(string name, bool value)
        {
            StoreString(name, value ? "1" : "0");
        }

        public void StoreInt(string name, int value)
        {
            StoreString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void StoreDouble(string name, double value)
        {
            StoreString(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public override void Dispose()
        {
            Native.PERU_ValueStore_Flush(instance);
            base.Dispose();
        }
    }
}
