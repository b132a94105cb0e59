using System;
using System.Runtime.CompilerServices;


namespace MusicStudio
{
    /// <summary>
    /// Code constants for the current module
    /// </summary>
    internal static class Codeman
    {
        /// <summary>
        /// 4 digit number that user can use to identify a version
        /// </summary>
        public static string ProductNumber = "2130";

        /// <summary>
        /// Unique object name, Used for INTEREP module, registry keys and sub directories for AppData
        /// </summary>
        public static string ObjectName = "MusicStudio2023";

        /// <summary>
        /// Name for support and funtional entity
        /// </summary>
        public static string ModuleName = "MusicStudio";

        /// <summary>
        /// Short version number is x.y.z
        /// </summary>
        public static string VersionShort = "1.10.0";

        /// <summary>
        /// Version number is x.y.z.xxyy (for updater and o&o)
        /// </summary>
        public static string VersionLong = "1.10.0.6 (2130)";

        /// <summary>
        /// x.y.z only, does not contain the format of xx.yy.zz!!
        /// </summary>
        public static string UpdateVersionShort = "1.10.0";

        /// <summary>
        /// Short version number as x.y.z, e.g. for About dialog and mark (right align)
        /// </summary>
        public static string DisplayVersionShort = "1.10.0";

        /// <summary>
        /// Version number as (x.y.z.nn) string (for support only)
        /// </summary>
        public static string DisplayVersionLong = "1.10.0.6 (2130)";
        /// <summary>
        /// Registry key for HKCU
        /// </summary>
        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Music Studio 2023";

        /// <summary>
        /// Registry key for HKCU without \Software
        /// </summary>
        public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Music Studio 2023";

        /// <summary>
        /// Name of the application, e.g. in registry, in dialogs
        /// </summary>
        public static string ApplicationName = "Pelmerel Music Studio 2023";

        /// <summary>
        /// No spaces in this tag!
        /// </summary>
        public static string ApplicationNameNoSpace = "PelmerelMusicStudio2023";

        /// <summary>
        /// Name of the companies Company, e.g. in registry
        /// </summary>
        public static string ApplicationCompany = "Pelmerel";

        /// <summary>
        /// Copyright info for coperation
        /// </summary>
        public static string ApplicationCopyright = "Copyright (C) 2008-2023 Pelmerel Technology GmbH Co. KG";
    }
}
