/*
 * Holds product, version, registry and application naming strings as public static fields,
 * defaulting to zero versions and empty names; they are mutable, not const, so any code can
 * overwrite them at runtime.
 */
namespace Portal
{
    /// <summary>
    /// Summary description for Codeman.
    /// </summary>
    internal static class Codeman
    {
        public static string ProductNumber = "0";
        public static string ObjectName = "Portal.Interop";
        public static string ModuleName = "Portal";
        public static string VersionShort = "0.0.0";
        public static string VersionLong = "0.0.0.0 (0)";
        public static string UpdateVersionShort = "0.0.0";
        public static string DisplayVersionShort = "0.0.0";
        public static string DisplayVersionLong = "0.0.0.0 (0)";
        /// <summary>
        /// In a verbatim string the backslashes are literal, so this value ends in two backslash
        /// characters.
        /// </summary>
        public static string WindowsRegistryKey = @"Software\\";
        public static string WindowsRegistryKeyNoSoftware = @"\";
        public static string ApplicationName = "";
        public static string ApplicationNameNoSpace = "";
        public static string ApplicationCompany = "";
        public static string ApplicationCopyright = "";
    }
}
