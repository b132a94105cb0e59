/*
 * A small borderless window over its owner that shows what a long action does, with a progress bar
 * (0 to Maximum, or running without end). The whole window is the abort area: a click raises
 * AbortClick, and the mouse over it highlights it. HasHoverEffect false stops both, e.g. once an
 * abort was asked for. It is shown without blocking; its properties belong to the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicStudio.Dialogs
{
    public class ProgressWindow : Window
    {
        private readonly TextBlock m_text = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
        private readonly ProgressBar m_bar = new ProgressBar { Height = 16, Minimum = 0, Maximum = 100 };
        private readonly Border m_frame;
        private bool m_bHasHoverEffect = true;

        public event EventHandler AbortClick;

        public ProgressWindow(Window owner)
        {
            Owner = owner;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            Cursor = Cursors.Hand;

            StackPanel panel = new StackPanel();
            panel.Children.Add(m_text);
            panel.Children.Add(m_bar);
            m_frame = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = SystemColors.ActiveBorderBrush,
                Background = SystemColors.WindowBrush,
                Padding = new Thickness(16),
                Child = panel
            };
            Content = m_frame;

            MouseEnter += (sender, e) => highlight();
            MouseLeave += (sender, e) => highlight();
            MouseLeftButtonUp += (sender, e) =>
            {
                if (m_bHasHoverEffect)
                    AbortClick?.Invoke(this, EventArgs.Empty);
            };
        }

        public bool IsIndeterminate
        {
            set { m_bar.IsIndeterminate = value; }
        }

        public string Text
        {
            set { m_text.Text = value; }
        }

        public double Progress
        {
            get { return m_bar.Value; }
            set { m_bar.Value = value; }
        }

        public double Maximum
        {
            get { return m_bar.Maximum; }
        }

        public bool HasHoverEffect
        {
            set
            {
                m_bHasHoverEffect = value;
                Cursor = value ? Cursors.Hand : Cursors.Wait;
                highlight();
            }
        }

        /// <summary>
        /// The window opens in the middle of parent.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public void ShowWindow()
        {
            Show();
        }

        public void HideWindow()
        {
            Close();
        }

        private void highlight()
        {
            m_frame.Background = m_bHasHoverEffect && IsMouseOver ? SystemColors.HighlightBrush : SystemColors.WindowBrush;
            m_text.Foreground = m_bHasHoverEffect && IsMouseOver ? SystemColors.HighlightTextBrush : SystemColors.WindowTextBrush;
        }
    }
}
