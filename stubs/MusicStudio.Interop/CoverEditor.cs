// Stand-in for the maker's MusicStudio.Interop library: CoverEditor, the native cover editor the program hosts in a
// window of its own. The editor is not part of this build: its window is a plain Win32 child window that says so, it
// has one page, and it reports that page's title to the host.
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop
{
    public static class CoverEditor
    {
        public enum CoverEditorCallbackType
        {
            eCEWCB_SetWindowTitle,
            eCEWCB_SetPageTitle,
            eCEWCB_SetPageSubTitle,
            eCEWCB_PageChanged,
            eCEWCB_GotoMainMenu,
            eCEWCB_DisplayHelp,
            eCEWCB_RunLinkTarget
        }

        /// <summary>
        /// data is a UTF-16 text that stays the editor's.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CoverEditorWizardCallback(CoverEditorCallbackType type, IntPtr data);

        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int SS_CENTER = 0x1;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hwnd);

        /// <summary>
        /// The editor's window as a child of <paramref name="parent"/>; the host sizes it. <paramref name="text"/> is
        /// shown above the notice when it is not empty.
        /// </summary>
        public static IntPtr CreateCoverEditorHandle(HandleRef parent, string text, CoverEditorWizardCallback callback)
        {
            string notice = "The cover editor is not part of this build.";
            IntPtr hwnd = CreateWindowEx(0, "STATIC", string.IsNullOrEmpty(text) ? notice : text + "\n" + notice,
                WS_CHILD | WS_VISIBLE | SS_CENTER, 0, 0, 0, 0, parent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (hwnd != IntPtr.Zero && callback != null)
            {
                IntPtr title = Marshal.StringToHGlobalUni("Cover editor");
                try
                {
                    callback(CoverEditorCallbackType.eCEWCB_SetPageTitle, title);
                }
                finally
                {
                    Marshal.FreeHGlobal(title);
                }
            }
            return hwnd;
        }

        public static void ReleaseCoverEditorHandle(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }

        /// <summary>
        /// The plain window has no work of its own to do while the program is idle.
        /// </summary>
        public static void Idle()
        {
        }

        /// <summary>
        /// The one page has nothing that must be finished before leaving it.
        /// </summary>
        public static bool CanGotoNextPage()
        {
            return true;
        }

        public static bool IsFirstPage()
        {
            return true;
        }

        public static bool IsLastPage()
        {
            return true;
        }

        /// <summary>
        /// There is no page after the one page (IsLastPage), so the host never asks for it.
        /// </summary>
        public static void GotoNextPage()
        {
        }

        /// <summary>
        /// There is no page before the one page (IsFirstPage), so the host never asks for it.
        /// </summary>
        public static void GotoPrevPage()
        {
        }
    }
}
