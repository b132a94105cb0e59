/*
 * Keeps a separate cover-editor window sized and placed over this wizard page, and turns the
 * wizard's Next and Back steps into steps inside the editor's own pages. The window is shown on
 * the first entry and whenever the page is entered while hidden. It is hidden when the user leaves
 * past the editor's first or last page, or goes to the main menu. While the window is shown, a 100
 * ms timer and the owner's move events keep its position and size current. The m_bWindowShown flag
 * gates all of this. Navigation works by returning this page as Next or Prev, so each step leaves
 * and re-enters the same page.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using System.Windows.Controls;
using Common.Wizard;
using Peru;
using LangID2.Interop;
using MusicStudio.Interop.Classes;
using Adav2.Interop;
using MusicStudio.Interop;
using FreeDB.Interop;
using Amf2_Mediainfo.Interop;
using MusicStudio.Controls;
using System.Windows.Controls.Primitives;
using Common.ComponentAbout;
using Common.Input;
using MusicStudio.Interfaces;
using Ash_Lang2;
using LangID2;
using Common.Lra;
using CueSheet.Interop;

namespace MusicStudio {
  public partial class CoverEditorPage : WizardPage {
    /// <summary>
    /// Fires on every dispatcher idle pass while the page is active. It is started in the
    /// constructor, stopped in OnLeave and restarted in OnEntered.
    /// </summary>
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    private DispatcherTimer idleTimer;

    /// <summary>
    /// A weak reference, so if the main menu page has been collected, Target is null and Next or
    /// Prev return null.
    /// </summary>
    private WeakReference m_mainMenuPage;
    private bool m_bFirstStartupOfCoverEditor = true;
    private bool m_bWindowShown;
    private bool m_bNextPageMainMenuOverride;
    private CoverEditorWindow m_Window;
    /// <summary>
    /// The ratio of monitor DPI to 96, used to turn screen pixels into WPF units; 1 means 96 DPI.
    /// </summary>
    private double dpiX = 1, dpiY = 1;
    /// <summary>
    /// Set through the Prev setter and cleared in OnEntered. While set, Back goes straight to that
    /// page and hides the editor.
    /// </summary>
    private IWizardPage m_prevPageOverride;
    private DispatcherTimer m_ResizeTimer;
    private Point m_lastPosition;
    private Size m_lastSize;
    /// <summary>
    /// True only while CoverEditor.CanGotoNextPage runs, so a second leave request during that call
    /// is refused.
    /// </summary>
    private bool bCanGotoNextPageDialogOpen;

    public CoverEditorPage(Window owner, IWizardPage mainMenuPage) {
      InitializeComponent();
      PageTitle = "";

      // Only the DPI of monitor 0 is read, and the X value is reused for Y. At 144 DPI this gives
      // 1.5 for both.
      dpiX = Peru.SystemInformation.GetMonitorDPI(0) / 96.0;
      dpiY = dpiX;

      m_Window = new CoverEditorWindow();
      m_Window.Owner = owner;
      // Moving the main window moves the page, so the owned editor window must follow it.
      owner.LocationChanged += new EventHandler(owner_LocationChanged);
      // The page lives as long as the main window; the editor goes with it.
      owner.Closed += new EventHandler(owner_Closed);
      m_mainMenuPage = new WeakReference(mainMenuPage);

      ControlHostElement.SizeChanged += new SizeChangedEventHandler(ControlHostElement_SizeChanged);
      m_Window.ContentHost.GotoMainMenu += new MusicStudio.Classes.CoverEditorHwndHost.CoverEditorEventHandler(ContentHost_GotoMainMenu);
      m_Window.ContentHost.ShowHelpTopic += new CoverEditorHwndHost.SetStringHandler(ContentHost_ShowHelpTopic);
      m_Window.ContentHost.SetPageTitle += new CoverEditorHwndHost.SetStringHandler(ContentHost_SetPageTitle);

      Loaded += new RoutedEventHandler(CoverEditorPage_Loaded);
      m_ResizeTimer = new DispatcherTimer();
      // Polls every 100 ms instead of reacting only to events, so layout shifts that raise no
      // SizeChanged still reach the window.
      m_ResizeTimer.Interval = TimeSpan.FromMilliseconds(100);
      m_ResizeTimer.Tick += new EventHandler(m_ResizeTimer_Tick);

      idleTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
      idleTimer.Tick += new EventHandler(idleTimer_Tick);
      idleTimer.Start();
    }

    private void idleTimer_Tick(object sender, EventArgs e) {
      m_Window.Idle();
    }

    void ContentHost_ShowHelpTopic(object sender, string sText) {
      HelpTopic = sText;
      App.Instance.ShowHelp(HelpTopic);
    }

    /// <summary>
    /// The wizard shows the title when it enters the page, so a title the editor sets while its
    /// page changes (inside OnEnter) is the one shown.
    /// </summary>
    void ContentHost_SetPageTitle(object sender, string sText) {
      PageTitle = sText;
    }

    void owner_Closed(object sender, EventArgs e) {
      idleTimer.Stop();
      m_ResizeTimer.Stop();
      m_Window.Dispose();
    }

    /// <summary>
    /// Resets the cached size and position to zero. The next timer tick then sees a change and
    /// repositions, unless the page really is at 0,0 with zero size.
    /// </summary>
    public void InvalidatePositions() {
      m_lastPosition = new Point();
      m_lastSize = new Size();
    }

    void m_ResizeTimer_Tick(object sender, EventArgs e) {
      // Repositions and resizes only when the page size or the computed screen point differs from
      // the cached values, so unchanged ticks cost only the comparison.
      if (m_bWindowShown) {
         try {
          // The host's offset in the page is taken first and then passed to the host's
          // PointToScreen. PointToScreen throws InvalidOperationException while the visual is not
          // connected to a presentation source, so that case is ignored here.
          Point position = ControlHostElement.TranslatePoint(new Point(0, 0), this);
          Point screenPos = ControlHostElement.PointToScreen(position);

          if (m_lastSize.Width != this.ActualWidth
            || m_lastSize.Height != this.ActualHeight
            || !m_lastPosition.Equals(screenPos)) {
              m_lastPosition = screenPos;
              m_lastSize.Width = this.ActualWidth;
              m_lastSize.Height = this.ActualHeight;

              updateWindowPosition();
              ResizeContent();
          }
        }
        catch (InvalidOperationException) { }
      }
    }

    ~CoverEditorPage() {
      m_ResizeTimer.Stop();
    }

    void CoverEditorPage_Loaded(object sender, RoutedEventArgs e) {
      updateWindowPosition();
    }

    /// <summary>
    /// Setting the override makes CanLeavePage allow the step and makes Next return the main menu
    /// page, so NextPage leaves the editor whatever its inner page is.
    /// </summary>
    void ContentHost_GotoMainMenu(object sender) {
      hideWindow();
      m_bNextPageMainMenuOverride = true;
      AppInfo.Wizard.NextPage();
    }

    void owner_LocationChanged(object sender, EventArgs e) {
      updateWindowPosition();
    }

    /// <summary>
    /// Uses the page's ActualWidth and ActualHeight, while the SizeChanged handler below uses the
    /// host border's new size.
    /// </summary>
    internal void ResizeContent() {
      m_Window.Width = this.ActualWidth;
      m_Window.Height = this.ActualHeight;
    }

    void ControlHostElement_SizeChanged(object sender, SizeChangedEventArgs e) {
      if (m_bWindowShown) {
        m_Window.Width = e.NewSize.Width;
        m_Window.Height = e.NewSize.Height;
        updateWindowPosition();
      }
    }

    private void updateWindowPosition() {
      if (m_bWindowShown) {
        try {
          Point position = ControlHostElement.TranslatePoint(new Point(0, 0), this);
          Point screenPos = this.PointToScreen(position);
          // Screen pixels are divided by the DPI ratio because Left and Top are in WPF units. At a
          // ratio of 1.5, a screen X of 300 becomes Left 200.
          m_Window.Left = screenPos.X / dpiX;
          m_Window.Top = screenPos.Y / dpiY;
        }
        catch (InvalidOperationException) {}
      }
    }

    public override bool CanLeavePage(bool nextPage) {
      // Refuses to leave while the base class forbids it or while an earlier CanGotoNextPage check
      // is still running.
      if (!base.CanLeavePage(nextPage) || bCanGotoNextPageDialogOpen) {
        return false;
      }

      bool bCanLeavePage = true;
      if (nextPage) {
        bCanGotoNextPageDialogOpen = true;
        bCanLeavePage = CoverEditor.CanGotoNextPage();
        bCanGotoNextPageDialogOpen = false;
      }

      // Going back, or going forward with the main menu override set, is always allowed here. Only
      // a plain Next depends on the editor's answer.
      return (m_bNextPageMainMenuOverride || !nextPage) || bCanLeavePage;
    }

    public override Common.IWizardPage Next {
      get {
        if (m_bNextPageMainMenuOverride) {
          return (IWizardPage)m_mainMenuPage.Target;
        }

        // Returning this page makes the wizard leave and re-enter it, and OnEnter then moves the
        // editor one inner page forward.
        if (!CoverEditor.IsLastPage()) {
          return this;
        }

        return (IWizardPage)m_mainMenuPage.Target;
      }
      set { }
    }

    public override Common.IWizardPage Prev {
      get {
        if (m_prevPageOverride != null) {
          return m_prevPageOverride;
        }

        // Same self-return as Next: Back re-enters this page, and OnEnter calls GotoPrevPage.
        if (!CoverEditor.IsFirstPage()) {
          return this;
        }

        return (IWizardPage)m_mainMenuPage.Target;
      }
      set {
        m_prevPageOverride = value;
      }
    }

    public override void OnEnter(bool nextPage) {
      base.OnEnter(nextPage);

      // A shown window means this entry is a self-step from Next or Prev, so the inner page
      // changes. A hidden window means the page is entered from outside, so the cached placement
      // is reset to force a new layout.
      if (m_bWindowShown) {
        if (nextPage) {
          CoverEditor.GotoNextPage();
        }
        else {
          CoverEditor.GotoPrevPage();
        }
      }
      else {
        InvalidatePositions();
      }

      // On the very first entry the window is shown here, before OnEntered, and the flag then
      // stays false for the life of the page.
      if (m_bFirstStartupOfCoverEditor) {
        showWindow();
      }
      m_bFirstStartupOfCoverEditor = false;
      bCanGotoNextPageDialogOpen = false;

      // HACK: Force a redraw of the main window (Otherwise parts of the upper menu does not get updated)
      AppInfo.MainWindow.Width += 1;
      // Changing the width by one and back forces the main window through a new layout pass.
      AppInfo.MainWindow.Width -= 1;
    }

    public override void OnLeave(bool nextPage) {
      base.OnLeave(nextPage);
      idleTimer.Stop();

      // A Back that was redirected by the Prev override always hides the editor, without checking
      // its inner page.
      if (!nextPage && m_prevPageOverride != null) {
        hideWindow();
        return;
      }

      // The window is hidden only when the step leaves the editor. Self-steps between inner pages
      // keep it shown, so it does not flicker.
      if (nextPage && CoverEditor.IsLastPage()) {
        hideWindow();
      }

      if (!nextPage && CoverEditor.IsFirstPage()) {
        hideWindow();
      }
    }

    public override void OnEntered(bool nextPage) {
      base.OnEntered(nextPage);
      idleTimer.Start();

      // Reaching this page with the window hidden means it came from outside, so a leftover main
      // menu override from an earlier exit is cleared before showing the window.
      if (!m_bWindowShown) {
        m_bNextPageMainMenuOverride = false;
        showWindow();
      }
      // The Prev override applies to one entry only and is dropped once the page has been entered.
      m_prevPageOverride = null;
    }

    [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.TransitionIn)]
    [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.TransitionOut)]
    [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.BackwardsTransitionIn)]
    [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.BackwardsTransitionOut)]
    public System.Windows.Media.Animation.Storyboard TransitionOverride {
      // A new 1 ms storyboard for all four transitions, so the self-steps between editor pages
      // appear instantly.
      get {
        System.Windows.Media.Animation.Storyboard sb = new System.Windows.Media.Animation.Storyboard();
        sb.Duration = TimeSpan.FromMilliseconds(1);
        return sb;
      }
    }

    [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.NextButton)]
    public bool NextButtonEnabledOverride {
      get {
        // Disables Next on the editor's last inner page. The main menu is then reached only
        // through the editor's own GotoMainMenu event.
        return !CoverEditor.IsLastPage();
      }
    }

    /// <summary>
    /// The timer runs only while the window is shown. Together with the flag, this stops all
    /// repositioning while the window is hidden.
    /// </summary>
    private void showWindow() {
      m_ResizeTimer.Start();
      m_Window.Show();
      m_bWindowShown = true;
    }

    private void hideWindow() {
      m_ResizeTimer.Stop();
      m_Window.Hide();
      m_bWindowShown = false;
    }
  }
}
