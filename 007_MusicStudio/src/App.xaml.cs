/*
 * Starts and stops the application around the native MusicStudio library. BeforeStartup reads the
 * command line, runs the native pre-start check, registers and selects languages, and sets up the
 * native GUI. OnStartup then connects logging, initialises the native app, AppInfo and the
 * factories, and starts the disc library with the stored drive-search setting. OnExit releases
 * these in close to reverse order.
 * Types only holds shared delegates and enums.
 */
using System;
using LangID2.Classes;
using LangID2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using MusicStudio.Interop;
using System.Linq;
using FreeDB.Interop;
using MusicStudio.Classes;
using Common;
using Ash_Lang2;

namespace MusicStudio {
  /// <summary>
  /// Holds the shared delegates and enums only. An instance carries no state.
  /// </summary>
  public class Types {
    public delegate bool ProgressHandler(ProgressType progressType, string progressText, double progress);

    public delegate bool WorkerContinueWarningHandler(string sMessage, int nSecondsToAutoContinue);

    public delegate bool TrackLoaded(MusicTrack track);

    public enum Quality {
      MEDIUM,
      GOOD,
      CD,
      HQ,
      CUSTOM
    }

    public enum DriveType {
      READ,
      WRITE
    }

    public enum ProgressType {
      UNKNOWN,
      BUFFERING,
      BURNAUDIOCD,
      RIPAUDIOCD,
      COPYFILE,
      WRITEFILETAG,
      RECORDING,
      ANALYZING,
      ENCODING,
      MIXING,
      CONVERTING,
      ERASEDISC,
      RENAMEFILE,
    }

    public Types() { }
  }

  public partial class App {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    public static App Instance;

    /// <summary>
    /// The two strings are the theme folder and the theme resource passed to the
    /// AshThemeApplication base.
    /// </summary>
    public App() : base("skins\\themes\\", "/Resources/theme.xml") {
      BeforeStartup += App_BeforeStartup;
      OpenFile = null;
      DoUnInstall = false;
      Instance = this;
    }

    public string OpenFile { get; set; }
    public bool DoUnInstall { get; set; }

    private bool App_BeforeStartup(object sender, System.Windows.StartupEventArgs e) {
      // Only the first argument selects an option, compared case-insensitively. "-u" turns on
      // uninstall mode. "-OPEN song.mp3" sets OpenFile only when a second argument exists and that
      // file exists. In every other case OpenFile stays null.
      if (e.Args.Count() > 0) {
        if (e.Args[0].ToLower().Equals("-u")) {
          DoUnInstall = true;
        }
        else if (e.Args[0].ToLower().Equals("-open") && e.Args.Length >= 2) {
          if (Peru.System.FileExists(Peru.Pathes.NativePathToUri(e.Args[1]))) {
            OpenFile = e.Args[1];
          }
        }
      }

      // Uninstall mode returns false with exit code 0, before any native or language setup runs.
      if (DoUnInstall) {
        Environment.ExitCode = 0;
        return false;
      }

      // Any nonzero native result is logged and returns false. The languages and the GUI are then
      // never set up.
      int nResult = MusicStudio.Interop.MusicStudio.OnBeforeStartup();
      if (nResult != 0) {
        log.Warning("BeforeStartup error: " + nResult);
        return false;
      }

      // The language packs must be registered before one is selected, because Init_GUI needs the
      // selected language's full ID.
      initLangs();
      setCurrentLanguage();

      MusicStudio.Interop.MusicStudio.Init_GUI(
              Codeman.ApplicationName
            , Codeman.ProductNumber
            , Codeman.UpdateVersionShort
            , false
            , Codeman.WindowsRegistryKey
            , AshLangManager.CurrentLanguage.FullID);

      return true;
    }

    protected override void OnStartup(System.Windows.StartupEventArgs e) {
      base.OnStartup(e);

      // The native side gets the global log manager pointer before InitStartup runs, so messages
      // from startup reach the same log.
      MusicStudio.Interop.MusicStudio.AddProxyLogManager(LogManager.GetGlobalLogmanagerInstancePtr());
      initDllMainApp();
      FreeDB.Interop.Utils.setProxyLog(LogManager.GetGlobalLogmanagerInstancePtr());

      // AppInfo.Init needs the native layer that InitStartup has just set up, because it reads
      // Features and starts analytics.
      AppInfo.Init();
      CodecFactory.Init();
      PlaylistExtensionFactory.Init();

      MusicStudio.Interop.MusicStudio.ExtendedSearch = 
        AppInfo.ValueStore.LoadBool(Constants.Registry_Drive_Setting_ExtendedSearch, false);
      log.Info("-> Extended Drive Search: " + MusicStudio.Interop.MusicStudio.ExtendedSearch);
      Adav2.Interop.ADAV.Init(MusicStudio.Interop.MusicStudio.ExtendedSearch);
      Adav2.Interop.ADAV.UpdateDrives();

      // From now on, every language change in the UI is passed on to the native side.
      AshLangManager.LanguageChanged += new EventHandler(AshLangManager_LanguageChanged);
    }

    protected override void OnExit(System.Windows.ExitEventArgs e) {
      // AppInfo shuts down first, which disposes the project, player and value store. The global
      // log manager is disposed only after that, and the native layer is fully deinitialised near
      // the end.
      AppInfo.ShutDown();
      Adav2.Interop.ADAV.Deinit();
      DiscInfoHelper.ClearCoverImageCache();

      MusicStudio.Interop.MusicStudio.RemoveProxyLogManager(LogManager.GetGlobalLogmanagerInstancePtr());
      LogManager.Instance.Dispose();
      MusicStudio.Interop.Classes.Equalizer.Release();
      FreeDB.Interop.Utils.setProxyLog(null);
      MusicStudio.Interop.MusicStudio.DeInitAll();
      Peru.Utils.CleanupGlobalInstances();

      base.OnExit(e);
    }

    void AshLangManager_LanguageChanged(object sender, EventArgs e) {
      MusicStudio.Interop.MusicStudio.SetLanguageID(AshLangManager.CurrentLanguage);
    }

    private void initDllMainApp() {
      log.Info("InitStartup");
      // Unlike the BeforeStartup checks, a failure here throws instead of returning false.
      if (MusicStudio.Interop.MusicStudio.InitStartup() != 0) {
        throw new Exception("error during InitStarttup");
      }
    }

    private void initLangs() {
      log.Info("initializing languages");
      // All four language modules come from the same LanguagePath and differ only in their module
      // name.
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "peru");
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "portal");
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "CommonCS");
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "MusicStudioCS");
    }

    private void setCurrentLanguage() {
      // Reading AppInfo.ValueStore here is the first touch of AppInfo, so its static constructor
      // opens the registry store at this point. If nothing is stored, the system language ID is
      // used.
      string sLanguageId = AppInfo.ValueStore.LoadString(Constants.Registry_LanguageId, LanguageID.SystemLanguageID.FullID);
      if (sLanguageId.Length == 0) {
        // An empty ID, from the registry or from the system, falls back to English.
        sLanguageId = "en-us"; // Default language (if we have no matching system language)
      }
      log.Info("setting the current language to " + sLanguageId);
      AshLangManager.CurrentLanguage = new LanguageID(sLanguageId);
      MusicStudio.Interop.MusicStudio.SetLanguageID(AshLangManager.CurrentLanguage);
    }

    public void ShowHelp(string sTopic) {
      MusicStudio.Interop.MusicStudio.ShowHelp(sTopic);
    }
  }
}
