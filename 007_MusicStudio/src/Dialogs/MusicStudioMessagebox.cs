/*
 * The program's message box: a text with OK, or a question with Yes and No, optionally with a
 * "do not show again" check box. ShowMessage may be called from any thread; it shows the box on
 * the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace MusicStudio.Dialogs
{
    public class MusicStudioMessagebox : BaseDialog
    {
        private readonly TextBlock m_text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(4) };
        private readonly CheckBox m_ignoreCheckBox = new CheckBox { Margin = new Thickness(4, 12, 4, 4) };

        public MusicStudioMessagebox(Window owner, bool bShowIgnoreCheckBox, bool bYesNo)
        {
            Owner = owner;
            m_ignoreCheckBox.Content = Lang._("MusicStudio.Dialogs.MusicStudioMessagebox.DoNotShowAgain", "Do not show this message again");
            m_ignoreCheckBox.Visibility = bShowIgnoreCheckBox ? Visibility.Visible : Visibility.Collapsed;
            if (bYesNo)
            {
                m_okButton.Content = Lang._("MusicStudio.Dialogs.MusicStudioMessagebox.Yes", "Yes");
                m_cancelButton.Content = Lang._("MusicStudio.Dialogs.MusicStudioMessagebox.No", "No");
            }
            else
            {
                m_cancelButton.Visibility = Visibility.Collapsed;
            }
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_text);
            panel.Children.Add(m_ignoreCheckBox);
            Content = panel;
        }

        /// <summary>
        /// True for OK or Yes.
        /// </summary>
        public bool HandleShowModal(string caption, string text)
        {
            Title = caption;
            m_text.Text = text;
            return HandleShowModal();
        }

        public bool IsIgnoredChecked
        {
            get { return m_ignoreCheckBox.IsChecked == true; }
        }

        public static void ShowMessage(Window owner, string caption, string text, bool bShowIgnoreCheckBox = false)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                new MusicStudioMessagebox(owner, bShowIgnoreCheckBox, false).HandleShowModal(caption, text)));
        }
    }
}
