/*
 * The main window hosts the wizard: a title bar, the current page and the navigation buttons. It
 * makes itself AppInfo.MainWindow before anything else, so projects and pages find it, then shows
 * the main menu. Every page change asks the page and the current project whether it may leave,
 * calls both the page's and the project's hooks, and updates the title and the buttons. Window
 * placement comes from the value store and is stored again on closing; closing asks every
 * MainWindowClosing handler and stops if any of them cancels.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Ash_Inet;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Common.Wizard;
using Common.Wizard.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Pages;

namespace MusicStudio {
  public partial class MainWindow : Window, IWizard {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    private static readonly string FeedbackMarkerName = Constants.Registry_DisplayNewMarker_Entry.Replace("%SETTING%", Constants.Registry_NewMarker_FeedbackButton);
    private bool m_bNavigating;

    /// <summary>
    /// Raised when the window is about to close, with its own arguments for each handler; any
    /// handler that cancels keeps the window open.
    /// </summary>
    public event CancelEventHandler MainWindowClosing;

    public MainWindow() {
      // Projects subscribe to MainWindowClosing in their constructors, so this comes first.
      AppInfo.MainWindow = this;
      InitializeComponent();
      Title = Codeman.ApplicationName;
      // The hidden cover editor window must not keep the application alive.
      Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

      AppInfo.Wizard = this;
      AppInfo.MainWindowTitleControl = TitleControl;
      TitleControl.IsFeedbackNewMarkerVisible = Utils.IsNewMarkerShown(FeedbackMarkerName);
      AppInfo.InAppMessageCount = AppInfo.InAppMessages?.Count ?? 0;
      loadPlacement();

      MainMenuPage mainMenuPage = new MainMenuPage();
      AppInfo.MainPage = mainMenuPage;
      mainMenuPage.OnEnter(true);
      showPage(mainMenuPage);
      mainMenuPage.OnEntered(true);

      // A file given with -open is an edit-files project, opened once the window is shown.
      if (!string.IsNullOrEmpty(App.Instance.OpenFile)) {
        Loaded += (sender, e) => mainMenuPage.StartEditFiles(App.Instance.OpenFile);
      }
    }

    /// <summary>
    /// Blurs the window's content while a progress window stands over it.
    /// </summary>
    public void BlurBackground() {
      ((UIElement)Content).Effect = new System.Windows.Media.Effects.BlurEffect { Radius = 4 };
    }

    public void RevertBackground() {
      ((UIElement)Content).Effect = null;
    }

    public IWizardNavigationControl NavigationControl {
      get { return Navigation; }
    }

    public IWizardPage CurrentPage { get; private set; }

    public void NextPage() {
      navigate(true, null);
    }

    public void PreviousPage() {
      navigate(false, null);
    }

    /// <summary>
    /// The "contact us" request of the service menu, handed with its two options to the maker's
    /// report service.
    /// </summary>
    public void SendReport(bool bOption1, bool bOption2) {
      AshInetManager.SendReport(bOption1, bOption2);
    }

    /// <summary>
    /// The window handle the service functions open their windows on.
    /// </summary>
    public WindowInteropHelper AshInetInteropWindow {
      get { return new WindowInteropHelper(this); }
    }

    /// <summary>
    /// A move requested while another one runs (a page may ask from inside CanLeavePage or
    /// OnEntered) follows once that one has ended. A null target means the current page's Next or
    /// Prev.
    /// </summary>
    private void navigate(bool nextPage, IWizardPage target) {
      if (m_bNavigating) {
        Dispatcher.BeginInvoke(new Action(() => navigate(nextPage, target)));
        return;
      }
      m_bNavigating = true;
      try {
        doNavigate(nextPage, target);
      }
      finally {
        m_bNavigating = false;
      }
    }

    private void doNavigate(bool nextPage, IWizardPage target) {
      IWizardPage current = CurrentPage;
      if (!current.CanLeavePage(nextPage) || (AppInfo.Project != null && !AppInfo.Project.CanLeavePage(nextPage, current))) {
        return;
      }

      // The target may be the current page itself: the cover editor steps its inner pages so.
      target = target ?? (nextPage ? current.Next : current.Prev);
      if (target == null) {
        return;
      }
      if (!nextPage && target == AppInfo.MainPage && current != target && !confirmLeaveJob(current)) {
        return;
      }

      current.OnLeave(nextPage);
      AppInfo.Project?.OnLeavePage(nextPage, current);
      target.OnEnter(nextPage);
      AppInfo.Project?.OnEnterPage(nextPage, target);
      showPage(target);
      target.OnEntered(nextPage);
      AppInfo.Project?.OnEnteredPage(nextPage, target);
    }

    /// <summary>
    /// Going back to the main page ends the job, so the user is asked first, unless the page has
    /// asked once to go back without that question.
    /// </summary>
    private bool confirmLeaveJob(IWizardPage current) {
      WizardPage page = current as WizardPage;
      if (page != null && page.GoBackToMainPageWithoutWarning) {
        page.GoBackToMainPageWithoutWarning = false;
        return true;
      }
      return MessageBox.Show(this,
        Lang._("MusicStudio.MainWindow.Message.LeaveJob.Text", "Do you want to stop this job and go back to the main menu?"),
        Codeman.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    private void showPage(IWizardPage page) {
      CurrentPage = page;
      PageHost.Content = page;
      TitleControl.Title = page.PageTitle;
      Navigation.HelpButtonEnabled = !string.IsNullOrEmpty(page.HelpTopic);
      Navigation.PreviousButtonEnabled = page.Prev != null;
      Navigation.NextButtonEnabled = page.Next != null && isNextButtonAllowed(page);
      AppInfo.IsHomeButtonEnabled = page != AppInfo.MainPage;
    }

    /// <summary>
    /// A page may switch its Next button through a bool property marked
    /// [PageButtonEnableOverride(NextButton)].
    /// </summary>
    private static bool isNextButtonAllowed(IWizardPage page) {
      foreach (PropertyInfo property in page.GetType().GetProperties()) {
        PageButtonEnableOverride buttonOverride = (PageButtonEnableOverride)Attribute.GetCustomAttribute(property, typeof(PageButtonEnableOverride));
        if (buttonOverride != null && buttonOverride.Button == PageButtonEnableOverride.PageButtonTypeEnum.NextButton && property.PropertyType == typeof(bool)) {
          return (bool)property.GetValue(page);
        }
      }
      return true;
    }

    private void Previous_Click(object sender, RoutedEventArgs e) {
      PreviousPage();
    }

    private void Next_Click(object sender, RoutedEventArgs e) {
      NextPage();
    }

    private void Home_Click(object sender, RoutedEventArgs e) {
      navigate(false, AppInfo.MainPage);
    }

    private void Help_Click(object sender, RoutedEventArgs e) {
      App.Instance.ShowHelp(CurrentPage.HelpTopic);
    }

    private void Feedback_Click(object sender, RoutedEventArgs e) {
      Utils.ClearNewMarker(FeedbackMarkerName);
      TitleControl.IsFeedbackNewMarkerVisible = false;
      AshInetHelper.ExecuteAshInetFeedbackFunction("x-pos=title");
    }

    /// <summary>
    /// The stored placement, if any; a maximized window keeps its normal bounds for later.
    /// </summary>
    private void loadPlacement() {
      Peru.ValueStore store = AppInfo.ValueStore;
      if (store == null) {
        return;
      }
      int nWidth = store.LoadInt(Constants.Registry_MainWindowWidth, 0);
      int nHeight = store.LoadInt(Constants.Registry_MainWindowHeight, 0);
      if (nWidth > 0 && nHeight > 0) {
        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = store.LoadInt(Constants.Registry_MainWindowX, 0);
        Top = store.LoadInt(Constants.Registry_MainWindowY, 0);
        Width = nWidth;
        Height = nHeight;
      }
      if (store.LoadBool(Constants.Registry_MainWindowMaximized, false)) {
        WindowState = WindowState.Maximized;
      }
    }

    private void storePlacement() {
      Peru.ValueStore store = AppInfo.ValueStore;
      if (store == null) {
        return;
      }
      Rect bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
      store.StoreInt(Constants.Registry_MainWindowX, (int)bounds.Left);
      store.StoreInt(Constants.Registry_MainWindowY, (int)bounds.Top);
      store.StoreInt(Constants.Registry_MainWindowWidth, (int)bounds.Width);
      store.StoreInt(Constants.Registry_MainWindowHeight, (int)bounds.Height);
      store.StoreBool(Constants.Registry_MainWindowMaximized, WindowState == WindowState.Maximized);
    }

    /// <summary>
    /// Any MainWindowClosing handler may keep the window open; then, while a job that has work to
    /// lose runs, the user is asked.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e) {
      if (MainWindowClosing != null) {
        foreach (CancelEventHandler handler in MainWindowClosing.GetInvocationList()) {
          CancelEventArgs args = new CancelEventArgs();
          handler(this, args);
          e.Cancel |= args.Cancel;
        }
      }
      if (!e.Cancel && AppInfo.Project != null && !AppInfo.Project.CloseAppWithoutMessage) {
        e.Cancel = MessageBox.Show(this,
          Lang._("MusicStudio.MainWindow.Message.CloseApp.Text", "A job is still open. Do you want to close the program?"),
          Codeman.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
      }
      if (!e.Cancel) {
        storePlacement();
        log.Info("main window closes");
      }
      base.OnClosing(e);
    }
  }
}
