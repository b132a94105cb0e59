/*
 * Base of every wizard page (code only, so XAML pages can derive from it). It carries the page
 * title, help topic and the Next/Prev links the wizard follows, and the hooks the wizard calls on a
 * page change. The page's keyboard shortcuts (see ShortcutUserControl) are bound while it is
 * shown.
 */
using System.Windows.Input;
using Common;
using MusicStudio.Controls;

namespace MusicStudio.Classes
{
    public class WizardPage : ShortcutUserControl, IWizardPage
    {
        public string PageTitle { get; set; }
        public string HelpTopic { get; set; }

        public virtual IWizardPage Next { get; set; }
        public virtual IWizardPage Prev { get; set; }

        /// <summary>
        /// Set to go back to the main page once without asking whether to leave the job.
        /// </summary>
        public bool GoBackToMainPageWithoutWarning { get; set; }

        public virtual bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public virtual void OnEnter(bool nextPage)
        {
            InitShortCuts();
        }

        /// <summary>
        /// The page is shown: the keyboard goes to its first control.
        /// </summary>
        public virtual void OnEntered(bool nextPage)
        {
            MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        public virtual void OnLeave(bool nextPage)
        {
            RemoveShortCuts();
        }
    }
}
