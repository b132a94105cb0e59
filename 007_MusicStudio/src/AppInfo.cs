/*
 * Holds application-wide static state: a registry-backed value store, the current project and
 * player, the genre list and links to the main window controls. The static constructor creates the
 * player lock and opens the store under HKEY_CURRENT_USER, except in design mode, where the store
 * stays null. Init reads the native features, upgrades the main menu settings and starts analytics
 * with that store. ShutDown disposes the project and player, ends analytics, saves the genre list
 * if it was loaded, disposes the store and deletes temp files. Several helpers fall back to
 * defaults when the store is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Controls;
using Common.Wizard.Interfaces;
using static Ash_Inet.Ash_Inet2;
using MusicStudio.Interfaces;
using System.Collections.Generic;
using System.IO;
using Common;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interop;
using System.ComponentModel;

namespace MusicStudio {
  public static class AppInfo {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    /// <summary>
    /// Field initialisers run before the static constructor body, so this flag is already set when
    /// initValueStore checks it.
    /// </summary>
    public static readonly bool IsDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

    private static MusicStudio.Interfaces.IProject project;
    private static ValueStore valueStore = null;
    private static Features features = null;
    private static ObservableCollection<string> _genreList = null;

    /// <summary>
    /// The lock object is created before the store opens, so Clear can always lock on it.
    /// </summary>
    static AppInfo() {
      PlayerLock = new object();
      initValueStore();
    }

    private static void initValueStore() {
      if (IsDesignMode) {
        return;
      }

      log.Info("InitValueStore");

      // Backslashes in the registry key become slashes. A key "A\B" gives
      // "registry:HKEY_CURRENT_USER/A/B".
      string sRegistryUri = "registry:HKEY_CURRENT_USER/" + Codeman.WindowsRegistryKey.Replace("\\", "/");
      Peru.Uri uri = new Peru.Uri(sRegistryUri);

      valueStore = ValueStore.CreateValueStore(uri, ValueStore.Access.FULL_ACCESS);
      // A failed open is only logged. The store stays null, and the null-checking helpers below
      // return their defaults.
      if (valueStore == null) {
        log.Error("valuestore is null. Uri: " + sRegistryUri);
      }

      uri.Dispose();
    }

    public static Features Features {
      get { return features; }
    }

    public static AshThemeApplication CurrentApp {
      get { return (AshThemeApplication)Application.Current; }
    }

    public static MainWindow MainWindow { get; set; }

    public static IWizardPage MainPage { get; set; }
    public static IWizard Wizard { get; set; }
    public static WizardNavigationControl WizardNavigation {
      get {
        return ((WizardNavigationControl)Wizard.NavigationControl);
      }
    }
    public static TitleContentControl MainWindowTitleControl { get; set; }

    public static bool IsHelpButtonEnabled {
      get { return Wizard.NavigationControl.HelpButtonEnabled; }
      set { Wizard.NavigationControl.HelpButtonEnabled = value; }
    }

    /// <summary>
    /// The setter updates both the title bar and the wizard navigation, but the getter reads only
    /// the navigation.
    /// </summary>
    public static bool IsHomeButtonEnabled {
      get { return WizardNavigation.HomeButtonEnabled; }
      set {
        MainWindowTitleControl.IsHomeButtonEnabled = value;
        WizardNavigation.HomeButtonEnabled = value;
      }
    }

    public static bool IsServiceButtonEnabled {
      get { return MainWindow.ServiceButton.Visibility == Visibility.Visible; }
      // False collapses the button, so it takes no layout space, rather than only hiding it.
      set { MainWindow.ServiceButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
    }

    public static bool IsFeedbackButtonEnabled {
      get { return MainWindowTitleControl.IsFeedbackButtonEnabled; }
      set { MainWindowTitleControl.IsFeedbackButtonEnabled = value; }
    }

    public static List<InAppMessageType> InAppMessages { get; set; }
    public static int InAppMessageCount {
      get { return MainWindow.ServiceButton.InAppMessageCount; }
      set { MainWindow.ServiceButton.InAppMessageCount = value; }
    }

    public static ValueStore ValueStore {
      get {
        return valueStore;
      }
    }

    public static MusicStudio.Interop.Player Player { get; set; }

    public static object PlayerLock { get; set; }

    /// <summary>
    /// Returns null when no root store exists, so callers must handle a null sub-store.
    /// </summary>
    public static ValueStore openSubValueStore(string sName, ValueStore.Access access = ValueStore.Access.FULL_ACCESS) {
      if (valueStore == null) {
        return null;
      }
      return valueStore.OpenSubStore(sName, access);
    }

    /// <summary>
    /// Upgrades the main menu settings by version number. A missing entry reads as 0. Moving to
    /// version 1 writes the version, then sets the feedback button's marker and one marker per main
    /// menu button type to true. Nothing is written when the version is already current, so markers
    /// the user has cleared are not set again.
    /// </summary>
    public static void ensureUpdatedMainMenuRegistrySettings() {
      using (ValueStore mainMenuStore = openSubValueStore(Constants.Registry_SubStore_MainMenu)) {
        if (mainMenuStore == null) {
          return;
        }
        int nVersion = mainMenuStore.LoadInt(Constants.Registry_Version, 0);
        int nNewVersion = nVersion;
        List<string> newNewMarkerElements = new List<string>();

        // Registry versions:
        // 0: No version entry
        // 1: Added indication flag for new features in the main menu (BubbleButton.BottomRightText)

        if (nNewVersion < 1) {
          nNewVersion = 1;
          newNewMarkerElements.Add(Constants.Registry_DisplayNewMarker_Entry.Replace("%SETTING%", Constants.Registry_NewMarker_FeedbackButton));
          foreach (MainMenuPageButtonTypeEnum buttonType in System.Enum.GetValues(typeof(MainMenuPageButtonTypeEnum))) {
            newNewMarkerElements.Add(MusicStudio.Classes.Utils.GetMainMenuButtonTypeRegistryName(buttonType));
          }
        }

        if (nNewVersion != nVersion) {
          mainMenuStore.StoreInt(Constants.Registry_Version, nNewVersion);

          // Enables new New Flags (Feature unlocked)
          foreach (string element in newNewMarkerElements) {
            mainMenuStore.StoreBool(element, true);
          }
        }
      }
    }

    public static void Init() {
      features = MusicStudio.Interop.MusicStudio.Features;

      // The settings upgrade runs before analytics starts, and both use the same root store.
      ensureUpdatedMainMenuRegistrySettings();
      MusicStudio.Interop.MusicStudio.StartAppAnalytics(Codeman.ApplicationNameNoSpace + "_" + Codeman.VersionShort, Codeman.ProductNumber, valueStore);
    }

    public static void ShutDown() {
      // The project and player are disposed before analytics ends and before the store they might
      // use is disposed.
      Clear();
      MusicStudio.Interop.MusicStudio.AppAnalytics?.endSession();
      // The genre list is saved only if GenreList was read during this run.
      if (_genreList != null) {
        MusicStudio.Classes.GenreListHelper.StoreGenreList(_genreList);
        _genreList = null;
      }

      if (valueStore != null) {
        valueStore.Dispose();
        valueStore = null;
      }

      try {
        // Any failure while deleting temp files is ignored, so it cannot stop the shutdown.
        Peru.System.DeleteAllCreatedTempFiles();
      }
      catch (Exception) { }
    }

    public static void Clear() {
      Project = null;
      // The player is disposed and cleared under PlayerLock, so code that takes the same lock sees
      // either a live player or null.
      lock (PlayerLock) {
        if (Player != null) {
          Player.Dispose();
          Player = null;
        }
      }
    }

    public static MusicStudio.Interfaces.IProject Project {
      get { return project; }
      set {
        // The previous project is disposed before the new one is stored. Only a non-null new
        // project is recorded in analytics, as "startProject." followed by its ID.
        bool bProjectWasAlreadySet = (project != null);
        if (bProjectWasAlreadySet) {
          project.Dispose();
        }

        if (value != null) {
          log.Info("AppInfo.project was set to " + value.GetType().FullName + " (" + value.ID + ")");
          MusicStudio.Interop.MusicStudio.AppAnalytics?.recordEvent("startProject." + value.ID);
        }
        else {
          log.Info("AppInfo.project was set to null");
        }
        project = value;

        // Make sure all is disposed
        if (bProjectWasAlreadySet) {
          System.GC.Collect();
          System.Threading.Thread.Sleep(250);
        }
      }
    }

    /// <summary>
    /// Returns default(T), which is null for reference types, when no project is set or the project
    /// is not a T.
    /// </summary>
    public static T GetProjectAs<T>() {
      if (project is T) {
        return (T)project;
      }
      return default(T);
    }

    public static ObservableCollection<string> GenreList {
      get {
        // Loaded once on first read and copied into an observable collection. Later changes to
        // that collection are saved on ShutDown.
        if (_genreList == null) {
          List<string> genres = MusicStudio.Classes.GenreListHelper.GetGenres();
          _genreList = new ObservableCollection<string>();
          foreach (string genre in genres) {
            _genreList.Add(genre);
          }
        }
        return _genreList;
      }
    }

    public static string GetCurrentLocalAppDataPath() {
      try {
        string sLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        if (sLocalAppDataPath == null) {
          return null;
        }
        // Makes sure the path ends with a separator before the application name is appended.
        // "...\Local" becomes "...\Local\<ApplicationName>\", and the folder is created if it is
        // missing.
        if (!sLocalAppDataPath.EndsWith("\\")) {
          sLocalAppDataPath += "\\";
        }
        sLocalAppDataPath = sLocalAppDataPath + Codeman.ApplicationName + "\\";
        if (!Directory.Exists(sLocalAppDataPath)) {
          Directory.CreateDirectory(sLocalAppDataPath);
        }
        return sLocalAppDataPath;
      }
      catch (Exception) {
      }
      // Any failure while reading or creating the folder returns null instead of throwing.
      return null;
    }

    public static bool DoShowMessageDialog(string sMessageTypRegistryName, bool bDefaultValue = true) {
      // With an empty setting name or no store, the caller's default is returned. This means the
      // dialog is shown unless the caller says otherwise.
      if (string.IsNullOrEmpty(sMessageTypRegistryName) || valueStore == null) {
        return bDefaultValue;
      }

      return valueStore.LoadBool(sMessageTypRegistryName, bDefaultValue);
    }

    public static void SetShowMessageDialog(string sMessageTypRegistryName, bool bValue) {
      // Without a name or a store, the choice is silently not saved.
      if (string.IsNullOrEmpty(sMessageTypRegistryName) || valueStore == null) {
        return;
      }

      valueStore.StoreBool(sMessageTypRegistryName, bValue);
    }
  }
}
