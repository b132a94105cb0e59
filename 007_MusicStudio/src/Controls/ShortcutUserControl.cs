/*
 * Base of controls and pages with keyboard shortcuts of their own (code only, so XAML can derive
 * from it). Shortcuts are registered once in doInitShortCuts, bound to the main window between
 * InitShortCuts and RemoveShortCuts (the control may not be in the window's tree yet), and handed
 * to doExecuteShortCut by their command name. A focused text box keeps the keys it handles itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicStudio.Controls
{
    public class ShortcutUserControl : UserControl
    {
        private readonly List<KeyBinding> m_shortCutKeys = new List<KeyBinding>();
        private readonly List<CommandBinding> m_shortCutCommands = new List<CommandBinding>();
        private bool m_bShortCutsInitialized;

        /// <summary>
        /// Binds the shortcuts; the first call registers them.
        /// </summary>
        public void InitShortCuts()
        {
            if (!m_bShortCutsInitialized)
            {
                doInitShortCuts();
                m_bShortCutsInitialized = true;
            }
            AppInfo.MainWindow.InputBindings.AddRange(m_shortCutKeys);
            AppInfo.MainWindow.CommandBindings.AddRange(m_shortCutCommands);
        }

        public void RemoveShortCuts()
        {
            foreach (KeyBinding key in m_shortCutKeys)
                AppInfo.MainWindow.InputBindings.Remove(key);
            foreach (CommandBinding command in m_shortCutCommands)
                AppInfo.MainWindow.CommandBindings.Remove(command);
        }

        /// <summary>
        /// Controls with shortcuts register them here with AddShortCut; the base has none.
        /// </summary>
        protected virtual void doInitShortCuts()
        {
        }

        /// <summary>
        /// The help text becomes the text of the shortcut's command.
        /// </summary>
        protected void AddShortCut(KeyGesture gesture, string sCommand, string sHelpText)
        {
            RoutedUICommand command = new RoutedUICommand(sHelpText, sCommand, typeof(ShortcutUserControl));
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
