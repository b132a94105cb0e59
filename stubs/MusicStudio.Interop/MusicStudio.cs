// Stand-in for the maker's MusicStudio.Interop library: MusicStudio, the audio engine's start-up, shut-down and
// application services. The engine itself is not needed to start: its checks pass, and its state is kept here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LangID2.Interop;

namespace MusicStudio.Interop
{
    public static class MusicStudio
    {
        private static IntPtr logManager = IntPtr.Zero;
        private static string languageId = string.Empty;
        private static string applicationName = string.Empty;

        /// <summary>
        /// The check before start-up; 0 lets the program start.
        /// </summary>
        public static int OnBeforeStartup()
        {
            return 0;
        }

        public static void SetLanguageID(LanguageID id)
        {
            languageId = id.FullID;
        }

        public static void Init_GUI(string appName, string productNumber, string updateVersion, bool flag, string registryKey, string languageFullId)
        {
            applicationName = appName;
            languageId = languageFullId;
            Trace.TraceInformation("MusicStudio.Interop: " + appName + " " + updateVersion + " (" + productNumber + "), " + registryKey + ", " + languageFullId);
        }

        public static void AddProxyLogManager(IntPtr logManagerPtr)
        {
            logManager = logManagerPtr;
        }

        public static void RemoveProxyLogManager(IntPtr logManagerPtr)
        {
            if (logManager == logManagerPtr)
                logManager = IntPtr.Zero;
        }

        /// <summary>
        /// Initialises the engine; 0 = ready.
        /// </summary>
        public static int InitStartup()
        {
            return 0;
        }

        public static Features Features { get; } = new Features();

        /// <summary>
        /// The usage session of this run, or null when none could be created.
        /// </summary>
        public static global::AppAnalytics.Interop.Analytics AppAnalytics { get; private set; }

        public static void StartAppAnalytics(string appId, string productNumber, Peru.ValueStore valueStore)
        {
            AppAnalytics = global::AppAnalytics.Interop.Analytics.createInstance(logManager);
            AppAnalytics?.startSession(appId, productNumber, valueStore);
        }

        /// <summary>
        /// Whether the drive search looks beyond the usual drives; handed to the disc library at start.
        /// </summary>
        public static bool ExtendedSearch { get; set; }

        /// <summary>
        /// No help viewer exists here; the topic asked for is logged.
        /// </summary>
        public static void ShowHelp(string topic)
        {
            Trace.TraceInformation("MusicStudio.Interop: help for " + applicationName + " (" + languageId + "): " + topic);
        }

        /// <summary>
        /// Frees the conversion memory the engine shares between conversions. The stand-in's conversions share none:
        /// each source and encoder frees its own buffers on Dispose, so nothing is left to free here.
        /// </summary>
        public static void ClearTempDataMemoryManager()
        {
        }

        /// <summary>
        /// The cover-search web sites, read when asked from the environment variable COVERSEARCH_PROVIDERS:
        /// "Name|address with %SEARCH%" entries separated by ';'. No site's address is known here, so without the
        /// variable the list is empty.
        /// </summary>
        public static List<Classes.CoversearchProvider> CreateCovdersearchProviderList()
        {
            List<Classes.CoversearchProvider> providers = new List<Classes.CoversearchProvider>();
            foreach (string entry in (Environment.GetEnvironmentVariable("COVERSEARCH_PROVIDERS") ?? string.Empty).Split(';'))
            {
                string[] parts = entry.Split(new[] { '|' }, 2);
                if (parts.Length == 2 && parts[0].Trim().Length > 0 && parts[1].Trim().Length > 0)
                    providers.Add(new Classes.CoversearchProvider(parts[0].Trim(), parts[1].Trim()));
            }
            return providers;
        }

        public static void DeInitAll()
        {
            AppAnalytics?.Dispose();
            AppAnalytics = null;
            Player.StopAll();
        }
    }
}
