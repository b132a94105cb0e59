namespace AppAnalytics {
  static internal class Codeman {

    #region Version Data

    public static string ProductNumber = "0";
    public static string ObjectName = "AppAnalytics.Interop";
    public static string ModuleName = "AppAnalytics";
    public static string VersionShort = "0.0.0";
    public static string VersionLong = "0.0.0.0 (0)";
    public static string UpdateVersionShort = "0.0.0";
    public static string DisplayVersionShort = "0.0.0";
    public static string DisplayVersionLong = "0.0.0.0 (0)";

    #endregion // Version Data

    /// <summary>
    /// Value to use as a root hive to project specific items
    /// </summary>
    public static string WindowsRegistryKey = "Software\\\\";

    /// <summary>
    /// Same windows registry key without the first software part
    /// </summary>
    public static string WindowsRegistryKeyNoSoftware = "\\";
    public static string ApplicationName = "";
    public static string ApplicationNameNoSpace = "";
    public static string ApplicationCompany = "";
    public static string ApplicationCopyright = "";
  }
}
