/*
 * Base of dialogs that are their own binding source (code only, so XAML dialogs can derive from
 * it): they announce their changed properties through firePropertyChanged. Given a help topic,
 * the dialog shows a help button beside OK. findScreenForCoordinates tells on which monitor a
 * point of the screen lies.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using MusicStudio.Dialogs;

namespace MusicStudio
{
    public class NotifyPropertyChangedDialog : BaseDialog, INotifyPropertyChanged
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        private const int MONITOR_DEFAULTTONULL = 0;
        private const int MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        public event PropertyChangedEventHandler PropertyChanged;

        public NotifyPropertyChangedDialog()
        {
        }

        public NotifyPropertyChangedDialog(string sHelpTopic)
        {
            Button helpButton = new Button { Content = Lang._("MusicStudio.Dialogs.NotifyPropertyChangedDialog.Help", "Help"), MinWidth = 80, Margin = new Thickness(4) };
            helpButton.Click += (sender, e) => App.Instance.ShowHelp(sHelpTopic);
            m_buttonPanel.Children.Insert(0, helpButton);
        }

        /// <summary>
        /// Shows or hides the Cancel button.
        /// </summary>
        public bool ShowAbortButton
        {
            set { m_cancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected void firePropertyChanged(string sName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sName));
        }

        /// <summary>
        /// The monitor that holds the screen point x, y; with bNearest a point outside every
        /// monitor gives the nearest one, else null.
        /// </summary>
        public Peru.SystemInformation.MonitorInformation findScreenForCoordinates(int x, int y, bool bNearest)
        {
            IntPtr monitor = MonitorFromPoint(new POINT { X = x, Y = y }, bNearest ? MONITOR_DEFAULTTONEAREST : MONITOR_DEFAULTTONULL);
            MONITORINFO info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref info))
                return null;
            return new Peru.SystemInformation.MonitorInformation(Rectangle.FromLTRB(info.rcMonitor.Left, info.rcMonitor.Top, info.rcMonitor.Right, info.rcMonitor.Bottom));
        }
    }
}
