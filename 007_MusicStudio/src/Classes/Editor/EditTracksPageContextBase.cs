/*
 * Bindable state for the track editor page: the cursor position and whether undo and redo are
 * available. Each setter raises a change notification on every assignment, even when the value is
 * unchanged. CursorTimestamp starts at -1.
 */
using System.Windows.Controls;

namespace MusicStudio.Classes.Editor
{
    public class EditTracksPageContextBase : BaseBindingItem
    {
        private double m_fCursorTimestamp = -1;
        private bool m_bUndoEnabled = false;
        private bool m_bRedoEnabled = false;

        public double CursorTimestamp
        {
            get { return m_fCursorTimestamp; }
            set { m_fCursorTimestamp = value; OnPropertyChanged("CursorTimestamp"); }
        }
        public bool IsUndoEnabled
        {
            get { return m_bUndoEnabled; }
            set { m_bUndoEnabled = value; OnPropertyChanged("IsUndoEnabled"); }
        }
        public bool IsRedoEnabled
        {
            get { return m_bRedoEnabled; }
            set { m_bRedoEnabled = value; OnPropertyChanged("IsRedoEnabled"); }
        }
    }
}
