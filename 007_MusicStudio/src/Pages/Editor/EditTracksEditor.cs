/*
 * Hosts a track editor canvas above a horizontal scroll bar. The canvas reports the visible range
 * and the end of the timeline, which size and place the bar; moving the bar scrolls the canvas.
 * The canvas's property changes are passed on under the same name. Copy, Cut and Paste go through
 * the track manager's copy-paste buffer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes.Editor;

namespace MusicStudio.Pages.Editor
{
    public class EditTracksEditor : UserControl, INotifyPropertyChanged
    {
        public static readonly string SelectionRangePropertyName = TrackEditorCanvas.SelectionRangePropertyName;

        private System.Windows.Controls.Primitives.ScrollBar m_scrollBar = new System.Windows.Controls.Primitives.ScrollBar { Orientation = Orientation.Horizontal, Minimum = 0 };
        /// <summary>
        /// Set while the bar follows the canvas, so that its ValueChanged does not scroll back.
        /// </summary>
        private bool m_bUpdatingScrollBar = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public EditTracksEditor()
            : this(new TrackEditorCanvas())
        {
        }

        protected EditTracksEditor(TrackEditorCanvas canvas)
        {
            Control = canvas;
            Control.ClipToBounds = true;
            Control.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
            Control.ScrollbarRangeChanged += Control_ScrollbarRangeChanged;
            m_scrollBar.ValueChanged += (sender, e) =>
            {
                if (!m_bUpdatingScrollBar)
                    Control.ScrollbarOffset = e.NewValue;
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_scrollBar, Dock.Bottom);
            panel.Children.Add(m_scrollBar);
            panel.Children.Add(Control);
            Content = panel;
        }

        public TrackEditorCanvas Control { get; private set; }

        public TrackEditorManager TrackManager
        {
            get { return Control.TrackManager; }
        }

        public UIElement EditorControl
        {
            get { return Control; }
        }

        private void Control_ScrollbarRangeChanged(TrackEditorCanvas sender, Range viewableRange, double fMax)
        {
            double fVisible = viewableRange.To - viewableRange.From;
            m_bUpdatingScrollBar = true;
            m_scrollBar.Maximum = System.Math.Max(0, System.Math.Max(fMax, viewableRange.To) - fVisible);
            m_scrollBar.ViewportSize = fVisible;
            m_scrollBar.LargeChange = fVisible;
            m_scrollBar.SmallChange = fVisible / 10;
            m_scrollBar.Value = viewableRange.From;
            m_bUpdatingScrollBar = false;
        }

        public void Copy()
        {
            TrackManager.CopyPasteBuffer = TrackManager.CopyTrack(new List<Track>(Control.TracksInSelection), Control.SelectionRange);
        }

        public void Cut()
        {
            if (Control.TracksInSelection.Count > 0)
                TrackManager.CopyPasteBuffer = TrackManager.CutTrack(new List<Track>(Control.TracksInSelection), Control.SelectionRange);
        }

        public bool Paste()
        {
            if (!CanPaste)
                return false;
            return TrackManager.PasteTrack(Control.SelectedTrack, Control.SelectionRange.From, TrackManager.CloneCopyPasteBuffer(), Control.SelectedRows);
        }

        public bool CanPaste
        {
            get { return TrackManager.CopyPasteBuffer != null && TrackManager.CopyPasteBuffer.Count > 0; }
        }
    }
}
