// Stand-in for the maker's Common library: ClipboardMonitor, tells listeners what the clipboard holds whenever it
// changes (Win32 clipboard format listener on a message-only window).
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Common
{
    public enum ClipboardFormat
    {
        Image,
        Text,
        UnicodeText,
        FileDrop
    }

    public static class ClipboardMonitor
    {
        /// <summary>
        /// data: the text for Text and UnicodeText, the paths (string[]) for FileDrop, null for Image (the listener
        /// takes the picture from the clipboard itself).
        /// </summary>
        public delegate void OnClipboardChangeEventHandler(ClipboardFormat format, object data);

        /// <summary>
        /// Raised on the thread that called Start, for a change to one of the four formats.
        /// </summary>
        public static event OnClipboardChangeEventHandler OnClipboardChange;

        private const int WM_CLIPBOARDUPDATE = 0x031D;
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);
        private static HwndSource window;
        private static int starts;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        /// <summary>
        /// Starts listening; every Start is ended by one Stop, and the last Stop ends listening.
        /// </summary>
        public static void Start()
        {
            if (starts++ > 0)
                return;
            window = new HwndSource(new HwndSourceParameters("ClipboardMonitor") { ParentWindow = HWND_MESSAGE, WindowStyle = 0 });
            window.AddHook(WndProc);
            AddClipboardFormatListener(window.Handle);
        }

        public static void Stop()
        {
            if (starts == 0 || --starts > 0)
                return;
            RemoveClipboardFormatListener(window.Handle);
            window.RemoveHook(WndProc);
            window.Dispose();
            window = null;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                handled = true;
                try
                {
                    if (Clipboard.ContainsImage())
                        OnClipboardChange?.Invoke(ClipboardFormat.Image, null);
                    else if (Clipboard.ContainsFileDropList())
                        OnClipboardChange?.Invoke(ClipboardFormat.FileDrop, Clipboard.GetFileDropList().Cast<string>().ToArray());
                    else if (Clipboard.ContainsText(TextDataFormat.UnicodeText))
                        OnClipboardChange?.Invoke(ClipboardFormat.UnicodeText, Clipboard.GetText(TextDataFormat.UnicodeText));
                    else if (Clipboard.ContainsText(TextDataFormat.Text))
                        OnClipboardChange?.Invoke(ClipboardFormat.Text, Clipboard.GetText(TextDataFormat.Text));
                }
                catch (ExternalException exc)
                {
                    // Another program still holds the clipboard open; its next change is reported again.
                    Trace.TraceWarning("ClipboardMonitor: the clipboard cannot be read: " + exc.Message);
                }
            }
            return IntPtr.Zero;
        }
    }
}
