/*
 * Hosts a native cover editor window inside a WPF layout through HwndHost. When WPF builds the
 * host, the native editor is created under the given parent handle and receives a callback
 * delegate. The editor later calls back with a message type and a pointer, and this class turns
 * each call into a .NET event that carries either nothing or a UTF-16 string. The delegate is kept
 * in a field for the life of the object, so it stays reachable while native code may call it. Idle
 * only forwards to the native idle routine.
 */
using System;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Peru;
using System.Windows;

using MusicStudio.Interfaces;
using MusicStudio.Interop;
using static MusicStudio.Interop.CoverEditor;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes
{
    public class CoverEditorHwndHost : HwndHost
    {
        #region Delegates

        public delegate void CoverEditorEventHandler(object sender);
        public delegate void SetStringHandler(object sender, string sText);
        public delegate void ShouldUpdateCacheHandler(CoverEditorHwndHost sender);

        #endregion

        #region Events
        public event SetStringHandler	    SetWindowTitle;
        public event SetStringHandler	    SetPageTitle;
        public event SetStringHandler	    SetPageSubTitle;
        public event SetStringHandler	    ShowHelpTopic;
        public event SetStringHandler	    RunLinkTarget;
        public event	CoverEditorEventHandler PageChanged;
        public event CoverEditorEventHandler	GotoMainMenu;

        #endregion

        #region Declarations
        /// <summary>
        /// The delegate is kept in a field so the garbage collector does not reclaim it while the
        /// native editor holds a pointer to it. A delegate created inline in BuildWindowCore would
        /// become unreachable once that call returned.
        /// </summary>
        private	CoverEditorWizardCallback m_callback;
        /// <summary>
        /// Holds the handle the native editor returned, so the same value is handed back to WPF.
        /// </summary>
        private HandleRef hwndHost;

        #endregion

        /// <summary>
        /// Construktor
        /// </summary>
        public CoverEditorHwndHost()
        {
            m_callback = new CoverEditorWizardCallback(onCoverEditorCallback);
        }

        #region Functions
        /// <summary>
        /// Reads a null-terminated UTF-16 string from native memory without freeing it, so the
        /// native side keeps ownership of the pointer. PtrToStringUni returns null for a zero
        /// pointer.
        /// </summary>
        private string getStringFromIntPtrNoFree(IntPtr ptr)
        {
            return Marshal.PtrToStringUni(ptr);
        }

        /// <summary>
        /// Runs on whichever thread the native editor calls from. Each case raises at most one
        /// event, and a message with no subscriber is dropped. A message type not listed in the
        /// switch has no effect.
        /// </summary>
        private void onCoverEditorCallback(CoverEditorCallbackType nType, IntPtr pData)
        {
            switch(nType)
            {
                case CoverEditorCallbackType.eCEWCB_SetWindowTitle:                              //!< Sets the window title of the main window (IntPtrIsUnicode)
                    if (SetWindowTitle != null)
                        SetWindowTitle(this, getStringFromIntPtrNoFree(pData));
                    break;
                case CoverEditorCallbackType.eCEWCB_SetPageTitle:                                //!< Sets the page title (IntPtrIsUnicode)
                    if (SetPageTitle != null)
                        SetPageTitle(this, getStringFromIntPtrNoFree(pData));
                    break;
                case CoverEditorCallbackType.eCEWCB_SetPageSubTitle:                             //!< Sets the page sub title (IntPtrIsUnicode)
                    if (SetPageSubTitle != null)
                        SetPageSubTitle(this, getStringFromIntPtrNoFree(pData));
                    break;
                case CoverEditorCallbackType.eCEWCB_PageChanged:                                 //!< Indicates that the page has been changed (no data)
                    if (PageChanged != null)
                        PageChanged(this);
                    break;
                case CoverEditorCallbackType.eCEWCB_GotoMainMenu:                                //!< Jumps to the main menu (no data)
                    if (GotoMainMenu != null)
                        GotoMainMenu(this);
                    break;
                case CoverEditorCallbackType.eCEWCB_DisplayHelp:                                 //!< Indicates that help should be displayed (IntPtrIsUnicode)
                    if (ShowHelpTopic != null)
                        ShowHelpTopic(this, getStringFromIntPtrNoFree(pData));
                    break;
                case CoverEditorCallbackType.eCEWCB_RunLinkTarget:                               //!< Runs a link target (IntPtrIsUnicode)
                    if (RunLinkTarget != null)
                        RunLinkTarget(this, getStringFromIntPtrNoFree(pData));
                    break;
            }
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // An empty string is passed as the second native argument. The returned handle becomes
            // the child window that WPF positions and sizes.
            hwndHost = new HandleRef(this, MusicStudio.Interop.CoverEditor.CreateCoverEditorHandle(hwndParent, "", m_callback));
            return hwndHost;
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            // Releases the window through the native API, using the handle WPF passes back, which
            // is the one BuildWindowCore returned.
            MusicStudio.Interop.CoverEditor.ReleaseCoverEditorHandle(hwnd);
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marks every message as unhandled so default processing runs; the returned zero is
            // then not used.
            handled = false;
            return System.IntPtr.Zero;
        }

        internal void Idle()
        {
            // Lets the native editor do its idle-time work. The call is only forwarded here and is
            // not scheduled by this class.
            MusicStudio.Interop.CoverEditor.Idle();
        } 

        #endregion
    }
}
