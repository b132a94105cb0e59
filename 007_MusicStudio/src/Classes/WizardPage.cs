/*
 * Base of every wizard page (code only, so XAML pages can derive from it). It carries the page
 * title, help topic and the Next/Prev links the wizard follows, the hooks the wizard calls on a
 * page change, and the page's keyboard shortcuts: registered once in doInitShortCuts, bound to
 * the main window while the page is shown, and handed to doExecuteShortCut. A focused text box
 * keeps the keys it handles itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Common;

namespace MusicStudio.Classes
{
    public class WizardPage : UserControl, IWizardPage
    {
        private readonly List<KeyBinding> m_shortCutKeys = new List<KeyBinding>();
        private readonly List<CommandBinding> m_shortCutCommands = new List<CommandBinding>();
        private bool m_bShortCutsInitialized;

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

        /// <summary>
        /// Binds the page's shortcuts; the first entry registers them.
        /// </summary>
        public virtual void OnEnter(bool nextPage)
        {
            if (!m_bShortCutsInitialized)
            {
                doInitShortCuts();
                m_bShortCutsInitialized = true;
            }
            AppInfo.MainWindow.InputBindings.AddRange(m_shortCutKeys);
            AppInfo.MainWindow.CommandBindings.AddRange(m_shortCutCommands);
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
            foreach (KeyBinding key in m_shortCutKeys)
                AppInfo.MainWindow.InputBindings.Remove(key);
            foreach (CommandBinding command in m_shortCutCommands)
                AppInfo.MainWindow.CommandBindings.Remove(command);
        }

        /// <summary>
        /// Pages with shortcuts register them here with AddShortCut; the base page has none.
        /// </summary>
        protected virtual void doInitShortCuts()
        {
        }

        /// <summary>
        /// The help text becomes the text of the shortcut's command.
        /// </summary>
        protected void AddShortCut(KeyGesture gesture, string sCommand, string sHelpText)
        {
            RoutedUICommand command = new RoutedUICommand(sHelpText, sCommand, typeof(WizardPage));
            m_shortCutKeys.Add(new KeyBinding(command, gesture));
            m_shortCutCommands.Add(new CommandBinding(command, (sender, e) => doExecuteShortCut(sCommand)));
        }

        /// <summary>
        /// Returns true when the command was handled.
        /// </summary>
        protected virtual bool doExecuteShortCut(string sCommand)
        {
            return false;
        }

        protected bool isRegisteredShortCutCommand(string sCommand)
        {
            return m_shortCutKeys.Any(key => ((RoutedCommand)key.Command).Name == sCommand);
        }
    }
}
