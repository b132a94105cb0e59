namespace FreeDB
{
    static class Codeman
    {
        // Following members are set by custom build rule

        // The AppId and OEMAppId
        public static string ProductNumber = "0";

        // Name of the object
        public static string ObjectName = "FreeDB.Interop";

        // Name of the module the object belongs to
        public static string ModuleName = "FreeDB";

        // The simple version numbers
        public static string VersionShort = "0.0.0";

        // The extended version number
        public static string VersionLong = "0.0.0.0 (0)";

        // The previous version number updates are derived from
        public static string UpdateVersionShort = "0.0.0";

        // Human readable version number
        public static string DisplayVersionShort = "0.0.0";

        // Human readable extended version number
        public static string DisplayVersionLong = "0.0.0.0 (0)";

        // Registry key to store component settings
        public static string WindowsRegistryKey = "Software\\\\";

        // Registry key to store component settings without leading "Software\"
        public static string WindowsRegistryKeyNoSoftware = "\\";

        // Application name like product name (without any blanks like
        // used for API calls and registry access
        public static string ApplicationName = "";

        // Application name like product name (w/o blanks) but with .exe ending
        public static string ApplicationNameNoSpace = "";

        // Application's company name
        public static string ApplicationCompany = "";

        // Application's copyright (used in About boxes)
        public static string ApplicationCopyright = "";
    }
}
