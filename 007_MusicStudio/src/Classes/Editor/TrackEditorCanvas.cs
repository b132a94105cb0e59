/*
 * Draws one or more rows of track waveforms on a horizontally zoomable timeline and turns mouse,
 * wheel and public calls into edits of a shared selection, of track positions and of cut markers.
 * Positions are seconds on the timeline, m_fZoomFactorX turns them into pixels, and
 * m_currentViewRange holds the first and last visible second. Mouse-down decides whether a gesture
 * selects a range, drags a cut marker or drags a track (through the grabber icon or a 500 ms
 * hold). Mouse-move updates the previews, and mouse-up commits the result to TrackEditorManager
 * and creates undo points. OnRender draws every layer in a fixed order, and it also recomputes the
 * hover track that the mouse handlers read on the next event and places or removes the floating
 * TrackToolControl.
 */
using AppAnalytics;
using Common;
using MusicStudio.Classes.Projects;
using MusicStudio.Pages.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// The TrackEditor is used as main editor for musictrack too edit, several for Edit-and Peakbuilding-functions
    /// </summary>
    public class TrackEditorCanvas : System.Windows.Controls.Canvas, INotifyPropertyChanged
    {
        #region notifying, when properties have been changed
        /// <summary>
        /// In the shown code this event is raised only for SelectionRange, through
        /// firePropertyChanged, after mouse-up and after keyboard nudges of the selection.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public static readonly string SelectionRangePropertyName = "SelectionRange";
        /// <summary>
        /// One PropertyChangedEventArgs per property name, so repeated notifications reuse the same
        /// instance instead of allocating a new one each time.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        #endregion
        #region constants for track-grid-lines
        /// <summary>
        /// One zoom band of the time grid. It applies when FromFactor &lt; m_fZoomFactorX &lt;
        /// ToFactor, both in pixels per second. GridLineSpacing and TextSpacing are in seconds, and
        /// TextForTimestamp turns a labelled timestamp into the header text.
        /// </summary>
        class GridGeneratorType
        {
            public double FromFactor { get; set; }
            public double ToFactor { get; set; }
            public double GridLineSpacing { get; set; }
            public double TextSpacing { get; set; }
            public TextForTimestampHandler TextForTimestamp { get; set; }
        }

        /// <summary>
        /// Filled once by initGridGeneratorTypes from fine to coarse. getGridGenerator returns the
        /// first band that matches, and it falls back to the last, coarsest entry.
        /// </summary>
        List<GridGeneratorType> m_gridGeneratorTypes;
        delegate string TextForTimestampHandler(double fTimestamp);

        
        /// <summary>
        /// All brushes and pens below are created and frozen in the constructor. A frozen Freezable
        /// is read-only, so WPF can share it between render passes without change tracking.
        /// </summary>
        Brush m_hoverTrackBrush = null;
        Brush m_moveTrackBrush = null;
        Brush m_selectedTrackBrush = null;
        Brush m_solidColorBrush = null;
        Pen m_backgroundGridPen = null;
        Brush m_backgroundColorBrush = null;
        Brush m_areaSelectionBrush = null;
        Pen m_linePen = null;
        Pen m_thickLinePen = null;

        Brush m_trackNameBgBrush;
        Brush m_trackNameBrush;
        Typeface m_trackNameFont = null;
        int m_trackNameFontSizePt = 0;
        int m_trackNameMargin = 0;
        /// <summary>
        /// The longest track name, in characters, shown in the hover label before it is cut and
        /// followed by "...". It is computed in the constructor from the width of an "M".
        /// </summary>
        int m_trackNameMaxChars;

        #endregion

        /// <summary>
        /// Half the row height in pixels. It is used as the vertical ScaleTransform factor, so an
        /// amplitude of 1.0 reaches the top and bottom edges of a row. SizeChanged and each draw
        /// pass recompute it.
        /// </summary>
        double m_fZoomFactorY = 100.0;
        /// <summary>
        /// Horizontal zoom in pixels per second. Every time/pixel conversion goes through
        /// getPixelPositionFromVirtual and getVirtualPositionFromPixel, and clipZoomFactorX keeps
        /// the value within 0.17..500.
        /// </summary>
        double m_fZoomFactorX = 1.0;
        /// <summary>
        /// The real track inside the manager that was clicked last. On a successful drop it is
        /// removed from its row, gets the preview's start and is inserted into the target row.
        /// </summary>
        Track m_selectedTrack = null;
        /// <summary>
        /// A clone of the clicked track, made at mouse-down. During a drag only its TrackStart
        /// changes, so it works as the preview while the original stays in place until the drop.
        /// </summary>
        Track m_moveTrack = null;
        /// <summary>
        /// Set by drawTracks on every render to the track under the mouse, or null. Mouse handlers
        /// and the tool-control logic read the value from the last render.
        /// </summary>
        Track m_hoverTrack = null;
        /// <summary>
        /// Timeline reference for track-drag deltas: the mouse timestamp at mouse-down, then moved
        /// on with each step by moveSelectedTrack, snap offset included.
        /// </summary>
        double m_selectedTrackDownPos = 0;
        SolidColorBrush m_thickLinePenBrush = null;

        /// <summary>
        /// Rebuilt by updateTracksInSelectionList after each mouse move, mouse-up and keyboard
        /// nudge. drawSelectedTrack draws these tracks in the highlight colour.
        /// </summary>
        public List<Track> TracksInSelection { get; } = new List<Track>();
        /// <summary>
        /// Row indices of the current row selection. Mouse-down clears it and adds the clicked row,
        /// and a range drag replaces it with a contiguous span. It can hold -1, and
        /// getSelectedRowHeight sorts it in place while drawing.
        /// </summary>
        public List<int> SelectedRows { get; private set; } = new List<int>();


        /// <summary>
        /// Mouse timestamp of the previous selection-drag step. MouseMove compares it exactly with
        /// the selection edges to find out which edge the last step placed, so that edge keeps
        /// following the mouse.
        /// </summary>
        double m_oldTimestamp = 0;
        /// <summary>
        /// Visible time span. From is the scroll position and To is always recomputed as From +
        /// ActualWidth / m_fZoomFactorX by updateViewRange.
        /// </summary>
        protected Range m_currentViewRange = new Range();
        /// <summary>
        /// During a drag From can be larger than To. fixSelectionRange swaps the values, and the
        /// public getter always normalises before returning.
        /// </summary>
        Range m_selectionRange = new Range();
        /// <summary>
        /// Anchor row for range drags; -1 until a click lands on a row. MouseMove builds
        /// SelectedRows from this row to the row under the mouse.
        /// </summary>
        int m_firstSelectedRow = -1;
        /// <summary>
        /// When true, selection clicks and drags keep the selection a single point at the mouse
        /// position.
        /// </summary>
        protected bool m_selectionRangeRestrictToPoint = false;


        /// <summary>
        /// Set by MouseEnter and MouseLeave; OnRender draws the vertical cursor line only while it
        /// is true.
        /// </summary>
        bool m_bMouseInControl = false;
        /// <summary>
        /// Playback position in seconds. A value of zero or less hides the marker, and
        /// getPlayMarkerPositionOrSelectionStart then falls back to the selection start.
        /// </summary>
        double m_fPlayerMarker = 0;
        Brush m_selectionLineBrush = null;
        SolidColorBrush m_playSelectionBrush = null;

        // cut marker
        protected double m_fSelectedCutMarker = -1;
        /// <summary>
        /// -1 means no marker is being dragged; otherwise this is the preview position of the
        /// dragged marker. The selected marker above is identified by its exact value in
        /// CutMarkers, and -1 there means none is selected.
        /// </summary>
        protected double m_fMoveCutMarker = -1;
        /// <summary>
        /// Mouse timestamp of the previous cut-marker drag step; moveSelectedCutMarker advances the
        /// preview by the difference.
        /// </summary>
        protected double m_fSelectedCutMarkerDownPos = 0;
        private SolidColorBrush m_cutSelectionBrush;
        private SolidColorBrush m_cutSelectionHoverBrush;

        /// <summary>
        /// Holds the rows, the tracks, the cut marker list and the undo points that this canvas
        /// reads and edits.
        /// </summary>
        private TrackEditorManager m_trackManager = null;
        /// <summary>
        /// Kept in a field so the finalizer can detach the very same delegate instance that the
        /// constructor attached.
        /// </summary>
        private TrackEditorManager.CollectionChangedHandler m_collectionChangedEvent;

        /// <summary>
        /// Either an internal child that OnRender creates for the hover track, or an external
        /// control set through SetExternalTrackToolControl. The canvas never removes an external
        /// control from its children; on a click into empty space it clears its tracks instead.
        /// </summary>
        private TrackToolControl m_trackToolControl = null;
        /// <summary>
        /// Makes the next OnRender rebuild the internal tool control at the current track position.
        /// It is set after a track drop, after zooming and when the control itself asks for a
        /// refresh.
        /// </summary>
        private bool m_refreshTrackToolControl = false;
        /// <summary>
        /// Hold detector started on every selection click: if the mouse stays still long enough,
        /// the clicked track becomes draggable (see m_clickTimer_Elapsed).
        /// </summary>
        System.Timers.Timer m_moveTrackTimer = null;

        /// <summary>
        ///  To be able to move a track the courser must first be an hover track above the move-grabber.
        ///  Furthermore a timer is started in order to check if the user clicks and hold the button left 
        ///  for a certain time. It is only then, after the timespan is elapsed is that the track is marked as moveable to
        ///  another place. The following bool value indicates if the track is moveable or not.
        /// </summary>
        private bool m_trackMoveable = false;

        /// <summary>
        /// Optional image resource for the grabber. When it exists the grabber is 24 pixels high;
        /// otherwise drawTrackMoveGrabber draws a filled 10-pixel rectangle.
        /// </summary>
        ImageSource m_trackMoveGrabberIcon = null;
        double m_trackMoveGrabberDiameter = 10;

        /// <summary>
        /// indicates if the editor is used to edit just one row or if it is used for multiple rows.
        /// Eg. multiple rows are used in the mixer-, trackview - editor
        /// One row is used by the waveeditor.
        /// </summary>
        private bool m_onlySingleRow = true;


        /// <summary>
        /// Constructor
        /// </summary>
        public TrackEditorCanvas()
        {
            // Every brush is given its opacity before Freeze, because a frozen brush can no longer
            // be changed.
            m_solidColorBrush = new SolidColorBrush(Colors.White);
            m_solidColorBrush.Opacity = 0.75;
            m_solidColorBrush.Freeze();

            m_hoverTrackBrush = new SolidColorBrush(Colors.White);
            m_hoverTrackBrush.Opacity = 0.8;
            m_hoverTrackBrush.Freeze();

            m_moveTrackBrush = new SolidColorBrush(Colors.Orange);
            m_moveTrackBrush.Opacity = 0.6;
            m_moveTrackBrush.Freeze();

            m_selectedTrackBrush = new SolidColorBrush(Color.FromRgb(70, 170, 255));
            m_selectedTrackBrush.Opacity = 0.8;
            m_selectedTrackBrush.Freeze();

            m_backgroundColorBrush = new SolidColorBrush(Colors.White);
            m_backgroundColorBrush.Opacity = 0.05;
            m_backgroundColorBrush.Freeze();

            m_areaSelectionBrush = new SolidColorBrush(Color.FromRgb(255, 243, 165));
            m_areaSelectionBrush.Opacity = 0.2;
            m_areaSelectionBrush.Freeze();

            m_playSelectionBrush = new SolidColorBrush(Color.FromRgb(140, 232, 255));
            m_playSelectionBrush.Freeze();

            m_cutSelectionBrush = new SolidColorBrush(Color.FromRgb(0, 100, 255));
            m_cutSelectionBrush.Freeze();

            m_cutSelectionHoverBrush = new SolidColorBrush(Color.FromRgb(0, 175, 255));
            m_cutSelectionHoverBrush.Freeze();


            m_selectionLineBrush = new SolidColorBrush(Colors.White);
            m_selectionLineBrush.Opacity = 1;
            m_selectionLineBrush.Freeze();

            Brush backgroundGridBrush = new SolidColorBrush(Colors.White);
            backgroundGridBrush.Opacity = 0.1;
            backgroundGridBrush.Freeze();
            m_backgroundGridPen = new Pen(backgroundGridBrush, 1.0);
            m_backgroundGridPen.Freeze();

            m_thickLinePenBrush = new SolidColorBrush(Colors.White);
            m_thickLinePenBrush.Opacity = 0.3;
            m_thickLinePenBrush.Freeze();

            m_thickLinePen = new Pen(m_thickLinePenBrush, 1.0);
            m_thickLinePen.Freeze();
            m_linePen = new Pen(m_solidColorBrush, 1.0);

            m_trackNameBrush = new SolidColorBrush(Colors.White);
            m_trackNameBrush.Freeze();

            m_trackNameBgBrush = new SolidColorBrush(Colors.Black);
            m_trackNameBgBrush.Opacity = 0.75;
            m_trackNameBgBrush.Freeze();

            // Font size in points. Text sizes are computed as points * 96 / 72 device-independent
            // pixels, so 9 pt becomes 12.
            m_trackNameFontSizePt = 9;
            m_trackNameMargin = 4;
            m_trackNameFont = new Typeface(
                new FontFamily("Segoe UI"),
                FontStyles.Normal,
                FontWeights.Thin,
                FontStretch.FromOpenTypeStretch(5),
                new FontFamily("Verdana"));

            // Number of rows the manager is created with; it becomes 3 only for an
            // EditTracksProject with EditThreeTrackSupport enabled.
            int trackNumbers = 1; // default just one track

            // The width of one "M" sets m_trackNameMaxChars to round(300 / width), but never below
            // 10. For example, an "M" 10 pixels wide allows 30 characters, and an "M" 40 pixels
            // wide gives round(7.5) = 8, which is raised to 10.
            var formattedText = new FormattedText(
                "M", CultureInfo.GetCultureInfo("en-us"),
                System.Windows.FlowDirection.LeftToRight,
                m_trackNameFont,
                m_trackNameFontSizePt * 96.0 / 72.0,
                m_trackNameBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // the track-name-with should be an aproximation of the
            // m-character-count multiplied by 300 pixels. 
            // But the text should at least be 10 charactes in length
            m_trackNameMaxChars = Math.Max(10, (int)Math.Round(300.0 / formattedText.Width, 0));


            // If the resource is missing the lookup yields null, the diameter stays at 10 and the
            // grabber is drawn as a rectangle.
            m_trackMoveGrabberIcon = Application.Current.Resources["MusicStudio.Style.Editor.TrackMoveGrabber"] as ImageSource;
            if (m_trackMoveGrabberIcon != null)
            {
                m_trackMoveGrabberDiameter = 24;
            }


            // Goes through the property setter, which only invalidates here because no tool
            // control exists yet.
            PlayerMarker = 0;

            initGridGeneratorTypes();

            if (AppInfo.GetProjectAs<EditTracksProject>() != null)
            {
                if (AppInfo.Features.EditThreeTrackSupport)
                {
                    trackNumbers = 3;
                }
            }
            // The manager is created with the row count chosen above. Its CollectionChanged keeps
            // the scrollbar and the drawing in step with track edits.
            m_trackManager = new TrackEditorManager(trackNumbers);
            m_collectionChangedEvent = new TrackEditorManager.CollectionChangedHandler(m_trackManager_CollectionChanged);
            m_trackManager.CollectionChanged += m_collectionChangedEvent;

            // All interaction goes through these handlers; e.Handled is set on mouse-down and
            // wheel so that parents don't handle them too.
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(EditorControl_SizeChanged);
            this.Loaded += new RoutedEventHandler(EditorControl_Loaded);
            this.MouseWheel += new MouseWheelEventHandler(EditorControl_MouseWheel);
            this.MouseMove += new MouseEventHandler(TrackEditorCanvas_MouseMove);
            this.MouseEnter += new MouseEventHandler(TrackEditorCanvas_MouseEnter);
            this.MouseLeave += new MouseEventHandler(TrackEditorCanvas_MouseLeave);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(TrackEditorCanvas_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(TrackEditorCanvas_MouseLeftButtonUp);

            // Aligns the lines and rectangles drawn in OnRender to device pixels so 1-pixel lines
            // stay crisp.
            this.SnapsToDevicePixels = true;

            m_linePen = new Pen(m_solidColorBrush, 1.0);
            m_linePen.Freeze();

            m_trackMoveable = false;
            // 500 ms hold interval. AutoReset makes it fire again every 500 ms until
            // m_clickTimer_Elapsed stops it or mouse-up does. Elapsed is attached only with more
            // than one row or when EditThreeTrackSupport is off; otherwise starting the timer has
            // no effect.
            m_moveTrackTimer = new System.Timers.Timer(500);
            if (trackNumbers > 1 || !AppInfo.Features.EditThreeTrackSupport)
            {
                m_moveTrackTimer.AutoReset = true;
                m_moveTrackTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_clickTimer_Elapsed); ;
            }
        }

        /// <summary>
        /// Detaches from the manager's CollectionChanged so the manager no longer calls into this
        /// canvas.
        /// </summary>
        ~TrackEditorCanvas()
        {
            if (m_trackManager != null)
            {
                m_trackManager.CollectionChanged -= m_collectionChangedEvent;
            }
        }
        /// <summary>
        /// Makes the canvas use a control placed elsewhere: IsExternal stops OnRender from creating
        /// or removing its own internal control. Passing null only resets the field.
        /// </summary>
        public void SetExternalTrackToolControl(TrackToolControl control)
        {
            this.m_trackToolControl = control;
            if (control != null)
            {
                m_trackToolControl.IsExternal = true;
                m_trackToolControl.Editor = this;
                m_trackToolControl.Update();
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread, because a System.Timers.Timer without a
        /// SynchronizingObject raises Elapsed there. The track becomes draggable only if the
        /// selection is still a point or spans at most 2 pixels, for example 0.2 s at 10 pixels per
        /// second. The check, the arming, the cursor and the redraw go through
        /// Dispatcher.BeginInvoke, so they run on the UI thread in turn with the mouse handlers.
        /// </summary>
        private void m_clickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke( new Action(
                delegate
                {
                    // A tick that was already queued when mouse-up stopped the timer must not arm
                    // the drag after the release.
                    if (!m_moveTrackTimer.Enabled) return;
                    double distance = m_selectionRange.To - m_selectionRange.From;
                    double pixelSizeInVirtual = getVirtualPositionFromPixel(2);
                    // Selections can be reversed during a drag, so the span is turned positive
                    // before it is compared.
                    if (distance < 0) distance *= -1;

                    if (this.m_selectionRange.IsPoint || distance <= pixelSizeInVirtual)
                    {
                        m_moveTrackTimer.Stop();
                        m_trackMoveable = true;
                        this.Cursor = Cursors.Hand;
                        InvalidateVisual();
                    }
                }));
        }
        //---------- Mouse-Routines ---------------------
        private void TrackEditorCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The order of the steps matters: a cut-marker hit first, then the delete icon, then
            // the track under the mouse. A normal selection only starts when neither a track drag
            // nor a cut-marker drag began, and the clicked row is always recorded last.
            e.Handled = true;

            // A click always starts a fresh row selection; the row under the mouse is added again
            // at the end of this handler.
            SelectedRows.Clear();
            // mouse down on cut marker
            m_fSelectedCutMarker = checkIsMouseOverCutMarker();
            // When the mouse is above the scissor icon band, checkIsMouseOverCutMarker returns the
            // previous selection, so an earlier selected marker stays selected. A hit starts a
            // drag whose preview begins at the marker itself.
            if (m_fSelectedCutMarker >= 0)
            {
                m_fMoveCutMarker = m_fSelectedCutMarker;
                m_fSelectedCutMarkerDownPos = getTimestampUnderMouseCursor();
            }

            // click on the delete-icon for the cutmarker
            var deleteCutMarker = checkIsDeleteCutMarkerVisible();
            // The marker is deleted by its exact value, followed by a cut undo point. This does
            // not stop the rest of the handler, so the click also places the selection.
            if(deleteCutMarker >= 0 && canDeleteCutMarkerVisible(deleteCutMarker))
            {
                CutMarkers.Remove(deleteCutMarker);
                m_trackManager.CreateUndoPointCut();
            }

            // Track selection and track dragging exist only in multi-row mode; single-row editors
            // only select time ranges and cut markers.
            if (!OnlySingleRow)
            {
                // mouse down on track
                Track newTrack = findTrackOnMousePosition();
                if (newTrack != null)
                {
                    if (m_selectedTrack != newTrack)
                    {
                        m_selectedTrack = newTrack;
                    }
                    // Starts the drag delta at the click position, so the preview moves by exactly
                    // the mouse travel from here on.
                    m_selectedTrackDownPos = getTimestampUnderMouseCursor();

                    // The preview is a clone, so dragging never alters the real track before the
                    // drop commits it.
                    m_moveTrack = (Track)newTrack.Clone();
                    // A press on the grabber makes the track draggable at once, without waiting
                    // for the hold timer.
                    if (mouseOverTrackMoveGrabber(newTrack))
                    {
                        m_trackMoveable = true;
                        Cursor = Cursors.Hand;
                    }
                }
                else
                {
                    if (m_selectedTrack != null)
                    {
                        m_selectedTrack = null;
                    }

                    if (m_moveTrack != null)
                    {
                        m_moveTrack = null;
                    }

                    // A click into empty space clears the track tools: an external control only
                    // clears its tracks and keeps a backup selection, while an internal one is
                    // taken out of the children and dropped.
                    if (m_trackToolControl != null)
                    {
                        if (m_trackToolControl.IsExternal)
                        {
                            m_trackToolControl.ClearTracks(true /*store backup selection*/);
                        }
                        else
                        {
                            Children.Remove(m_trackToolControl);
                            m_trackToolControl = null;
                        }
                    }
                }
            }

            // The selection is changed only when this press did not start a track drag or a
            // cut-marker drag.
            if (!m_trackMoveable && m_fSelectedCutMarker < 0)
            {
                // normal selection
                switch (checkMouseInResizeMode())
                {
                    // Not near an edge: the selection collapses to a point at the click.
                    case 0: // normal mode: set new selection position
                        {
                            double fTimestamp = getTimestampUnderMouseCursor();
                            m_selectionRange.From = fTimestamp;
                            m_selectionRange.To = m_selectionRange.From;
                        }
                        break;
                    // Near the From edge: the old To becomes the fixed end and the clicked time
                    // the moving end, and fixSelectionRange below puts the values back in order.
                    // For 4..8 clicked at 4.02 this gives 4.02..8. The clicked time is the edge
                    // the drag moves.
                    case -1: // left edge
                        {
                            double fTimestamp = getTimestampUnderMouseCursor();
                            m_oldTimestamp = fTimestamp;
                            m_selectionRange.From = m_selectionRange.To;
                            m_selectionRange.To = fTimestamp;
                            if (m_selectionRangeRestrictToPoint)
                            {
                                m_selectionRange.From = m_selectionRange.To;
                            }
                        }
                        break;
                    // Near the To edge: the range stays, and To is marked as the edge the drag
                    // moves.
                    case 1: // right edge
                        m_oldTimestamp = m_selectionRange.To;
                        break;
                }
                // Starts the hold detection; it fires only if the press lasts at least 500 ms.
                m_moveTrackTimer.Start();
                fixSelectionRange();
            }

            // Records the clicked row and makes it the anchor of later range drags. A click in the
            // header or a gap yields -1 and is not recorded.
            int mouseRowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
            if ((mouseRowIndex >= 0) && (!SelectedRows.Contains(mouseRowIndex)))
            {
                SelectedRows.Add(mouseRowIndex);
                m_firstSelectedRow = mouseRowIndex;
            }
            InvalidateVisual();
        }

        private void TrackEditorCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Stops the hold timer first, so a release before 500 ms never makes the track
            // draggable.
            m_moveTrackTimer.Stop();
            // After a track drag the selection collapses to the drop point instead of keeping the
            // range the drag may have touched.
            if (m_trackMoveable)
            {   // We placed or moved the Track elswhere with help of the Move-grabber-icon...
                double fTimestamp = getTimestampUnderMouseCursor();
                m_selectionRange.From = fTimestamp;
                m_selectionRange.To = m_selectionRange.From;
            }
            fixSelectionRange();

            // Commits a track drag only when a track was clicked, a preview exists and the drag
            // was armed by the grabber or the hold timer.
            if (m_selectedTrack != null && m_moveTrack != null && m_trackMoveable)
            {
                int nMoveToRowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
                // The manager decides whether the preview fits into the target row; when it does
                // not, the preview is dropped and the track stays where it was.
                if (m_trackManager.FitsInSwitchRow(m_selectedTrack, m_moveTrack, nMoveToRowIndex))
                {
                    // Delete, restart, insert: the track must leave its old row before it is
                    // inserted with the preview's start, and a single undo point then covers the
                    // whole move.
                    m_trackManager.DeleteTrack(m_selectedTrack);
                    m_selectedTrack.TrackStart = m_moveTrack.TrackStart;
                    m_trackManager.InsertTrack(m_selectedTrack, nMoveToRowIndex);
                    m_trackManager.CreateUndoPoint();
                    // The tool control still sits at the old track position, so the next render
                    // must rebuild it.
                    m_refreshTrackToolControl = true;
                }
                m_moveTrack = null;
            }
            else
            {
                m_trackMoveable = false;
            }


            // release cut marker
            if (m_fSelectedCutMarker >= 0)
            {
                // Commits the dragged marker. A release without movement leaves the marker
                // unchanged and returns false, and the selection then jumps to the marker instead,
                // unless a track drag was active.
                if (!moveSelectedCutMarkerToPosition(m_fMoveCutMarker))
                {
                    if (!m_trackMoveable)
                    {
                        m_selectionRange.From = m_fMoveCutMarker;
                        m_selectionRange.To = m_selectionRange.From;
                        fixSelectionRange();
                    }
                }
                // Ends the marker drag but keeps m_fSelectedCutMarker, so MoveSelectedMarker can
                // still nudge that marker with the keyboard.
                m_fMoveCutMarker = -1;
                m_fSelectedCutMarkerDownPos = 0;
            }
            m_trackMoveable = false;

            // Listeners see the new selection only now, at release, and not during the drag.
            firePropertyChanged(TrackEditorCanvas.SelectionRangePropertyName);
            updateTracksInSelectionList();
            if (m_trackToolControl != null)
            {
                m_trackToolControl.Update();  // no rows selected so the control should have no content
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Finds the selected marker by exact value in the manager's list, clamps the new position
        /// to 0..end of the last track and writes it into the same slot. Returns false when no
        /// marker is selected, the position is unchanged or the value is not in the list.
        /// </summary>
        private bool moveSelectedCutMarkerToPosition(double fNewMarkerPosition)
        {
            if (m_fSelectedCutMarker < 0 || Utils.IsDoubleEqual(m_fSelectedCutMarker, fNewMarkerPosition, double.Epsilon))
            {
                return false;
            }

            // Values are compared exactly, because the selected value was read from this list or
            // written back to it after the last move.
            List<double> cutMarkers = m_trackManager.CutMarkers;
            for (int i = 0; i < cutMarkers.Count; i++)
            {
                if (cutMarkers[i] == m_fSelectedCutMarker)
                {
                    // The clamp covers 0 up to getMaxVirtualWidth: with the last track ending at
                    // 60 s, a request for 63 s stores 60 s and a request for -1 s stores 0.
                    fNewMarkerPosition = Utils.Clamp(fNewMarkerPosition, 0, getMaxVirtualWidth());
                    cutMarkers[i] = fNewMarkerPosition;
                    m_trackManager.CreateUndoPointCut();
                    // The selection follows the marker's new value, so the next move still finds
                    // it by equality.
                    m_fSelectedCutMarker = fNewMarkerPosition;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the selected cut marker, or else the whole selection, by one screen pixel to the
        /// left (negative) or right (positive). The step is 1 / zoom seconds, for example 0.1 s at
        /// 10 pixels per second.
        /// </summary>
        public void MoveSelectedMarker(int nDirection)
        {
            if (nDirection == 0)
            {
                return;
            }
            // Any size of input becomes a single step of -1 or +1; zero has already returned.
            nDirection = Math.Min(1, Math.Max(-1, nDirection));
            double fIncrement = getVirtualPositionFromPixel(nDirection);

            // A selected marker moves; otherwise the selection moves instead.
            if (m_fSelectedCutMarker >= 0)
            {
                moveSelectedCutMarkerToPosition(m_fSelectedCutMarker + fIncrement);
                InvalidateVisual();
                return;
            }

            // The width is kept while moving, so 10..12 moved right at 10 pixels per second
            // becomes 10.1..12.1. A point keeps width zero.
            double fDiff = m_selectionRange.To - m_selectionRange.From;
            if (m_selectionRange.IsPoint)
            {
                fDiff = 0;
            }

            m_selectionRange.From += fIncrement;
            // From may lie only between 0 and the end of the last track minus the width: with a
            // width of 2 and a last end at 60, From stops at 58 and To at 60.
            m_selectionRange.From = Utils.Clamp(m_selectionRange.From, 0, getMaxVirtualWidth() - fDiff);
            m_selectionRange.To = m_selectionRange.From + fDiff;

            firePropertyChanged(TrackEditorCanvas.SelectionRangePropertyName);
            updateTracksInSelectionList();
            if (m_trackToolControl != null)
            {
                m_trackToolControl.Update();  // no rows selected so the control should have no content
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Swaps From and To when reversed, so every reader after it can count on From &lt;= To.
        /// </summary>
        private void fixSelectionRange()
        {
            if (m_selectionRange.From > m_selectionRange.To)
            {
                double x = m_selectionRange.From;
                m_selectionRange.From = m_selectionRange.To;
                m_selectionRange.To = x;
            }
        }

        /// <summary>
        /// Collects the tracks covered by the selection. For a range, these are the tracks in each
        /// selected row that IsInside reports. For a point, the row is the selected track's row
        /// (row 0 in single-row mode), and any tracks there that IsInside reports for the point are
        /// added.
        /// </summary>
        private void updateTracksInSelectionList()
        {
            TracksInSelection.Clear();
            if (!m_selectionRange.IsPoint)
            {
                foreach (int row in SelectedRows)
                {
                    // SelectedRows can hold -1 when a range drag starts from an unset anchor; such
                    // entries are skipped.
                    if (row < 0)
                        continue;

                    foreach (Track track in m_trackManager.GetRow(row))
                    {
                        if (track.IsInside(m_selectionRange))
                            TracksInSelection.Add(track);
                    }
                }
            }
            else
            {
                // the selection range is a point - take a selected track by determining the selected track
                if (m_selectedTrack == null && !m_onlySingleRow)
                {
                    // In multi-row mode without a clicked track, it tries to take one from the row
                    // under the mouse; when none is found, the list stays empty.
                    Track trackInSelection = getTrackInSelection();
                    if (trackInSelection == null)
                    {
                        return;
                    }
                    m_selectedTrack = trackInSelection;
                }

                // get the row of the selected track, and take all tracks in that row which are inside the selection
                int rowIndex = -1;
                // A single-row editor has only row 0, so no selected track is needed to choose the
                // row.
                if (m_onlySingleRow)
                {
                    rowIndex = 0;
                }
                else
                {
                    rowIndex = m_trackManager.GetRowOf(m_selectedTrack);
                }
                // GetRowOf returned no row for the selected track, so the list stays empty.
                if (rowIndex < 0)
                {
                    return;
                }
                foreach (Track track in m_trackManager.GetRow(rowIndex))
                {
                    if (track != null)
                    {
                        if (track.IsInside(m_selectionRange))
                            TracksInSelection.Add(track);
                    }
                }
            }
        }

        /// <summary>
        /// finds a track that is in the editor's selection area
        /// </summary>
        /// <note>it is important that selected track is in a visible row, otherwise it is not found.<br/>
        /// Otherwise- PlayCommamd, if selection is only one track, will not play the track.</note>
        /// <returns></returns>
        private Track getTrackInSelection()
        {
            // Only the row under the mouse is searched; a pointer in the header or a gap between
            // rows returns null.
            int rowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
            if (rowIndex < 0)
            {
                return null;
            }

            // Sorting a copy leaves the manager's order as it is while the earliest track is
            // tested first.
            var list = m_trackManager.GetRow(rowIndex).ToList();
            // sort by track start position
            list.Sort((track1, track2) => { return track1.TrackStart == track2.TrackStart ? 0 : track1.TrackStart < track2.TrackStart ? -1 : 1; });
            
            // check if the selection range is in a track
            foreach (Track track in list)
            {
                // A track qualifies when its start or its end lies strictly inside the selection:
                // with a selection of 5..9, a track of 7..20 or one of 1..6 matches, but one of
                // 9..12 does not.
                if (track.TrackStart > SelectionRange.From && track.TrackStart < SelectionRange.To)
                {
                    return track;
                }
                else if (track.TrackEnd > SelectionRange.From && track.TrackEnd < SelectionRange.To)
                {
                    return track;
                }
            }
            return null;
        }

        private void TrackEditorCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            m_bMouseInControl = false;
            this.InvalidateVisual();
        }
        private void TrackEditorCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            m_bMouseInControl = true;
            this.InvalidateVisual();
        }

        /// <summary>
        /// The getter returns the internal range after putting From before To. The setter first
        /// tidies the old range, then stores the new value as given, and a reversed value is tidied
        /// on the next read.
        /// </summary>
        public Range SelectionRange
        {
            get
            {
                fixSelectionRange();
                return m_selectionRange;
            }
            set
            {
                fixSelectionRange();
                m_selectionRange = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Decides between a single-row editor and multi-row mode. Multi-row mode enables clicking,
        /// hovering, dragging and the tool control for tracks, and it is read on every mouse-down
        /// and render.
        /// </summary>
        public bool OnlySingleRow
        {
            get
            {
                return m_onlySingleRow;
            }
            set
            {
                m_onlySingleRow = value;
            }
        }


        /// <summary>
        /// Hit-tests the mouse against the selection edges within 5 pixels and sets the cursor as a
        /// side effect. Returns 1 near To, -1 near From, and 0 otherwise. To is tested first, so
        /// for a point selection a click on it returns 1.
        /// </summary>
        private int checkMouseInResizeMode()
        {
            double position = getTimestampUnderMouseCursor();
            // 5 pixels turned into seconds: 0.5 s at 10 pixels per second, 0.01 s at 500.
            double posmargin = getVirtualPositionFromPixel(5);

            if (Utils.IsDoubleEqual(position, m_selectionRange.To, posmargin))
            {
                Cursor = Cursors.SizeWE;
                return 1;
            }
            else if (Utils.IsDoubleEqual(position, m_selectionRange.From, posmargin))
            {
                Cursor = Cursors.SizeWE;
                return -1;
            }

            Cursor = Cursors.Arrow;
            return 0;
        }

        /// <summary>
        /// Returns the marker whose delete icon is under the mouse, or -1, and sets the cursor.
        /// Only a 15-pixel band starting CutDeleteDistanceToHeaderPanel below the header counts
        /// vertically.
        /// </summary>
        private double checkIsDeleteCutMarkerVisible()
        {
            double xMousePos = Mouse.GetPosition(this).X;
            double yMousePos = Mouse.GetPosition(this).Y;
            if (yMousePos < TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel || yMousePos > TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel + 15)
            {
                return -1;
            }
            double fTimestamp = getTimestampUnderMouseCursor();
            double fPosmargin = getVirtualPositionFromPixel(9.5);

            foreach (double fCutMarker in this.CutMarkers)
            {
                // The comparison centre lies 9.5 pixels right of the marker and uses the same 9.5
                // pixels as tolerance, so the zone starts at the marker line and reaches about 19
                // pixels to its right. The first marker that matches wins.
                if (Utils.IsDoubleEqual(fTimestamp, fCutMarker + fPosmargin, fPosmargin))

                {
                    this.Cursor = Cursors.Hand;
                    return fCutMarker;
                }
            }

            this.Cursor = Cursors.Arrow;

            return -1;
        }

        /// <summary>
        /// Returns the marker whose scissor grabber is under the mouse, or -1, and sets the cursor.
        /// Above the icon band it returns the current selection without any test, which is why
        /// clicks high in the header keep a marker selected.
        /// </summary>
        protected virtual double checkIsMouseOverCutMarker()
        {
            double xMousePos = Mouse.GetPosition(this).X;
            double yMousePos = Mouse.GetPosition(this).Y;
            if (yMousePos < TrackConstants.HeaderPanelHeight - TrackConstants.CutMoveIconHeight - 2)
            {
                return m_fSelectedCutMarker;
            }

            double fTimestamp = getTimestampUnderMouseCursor();
            // Half the icon width in seconds. The comparison centre below lies half an icon to the
            // left of the marker, moved 8 pixels right, with an 8-pixel tolerance, so the hit zone
            // starts at the left edge of the icon.
            double fActualWidth = getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth) / 2;
            double fPosmargin = getVirtualPositionFromPixel(8);


            foreach (double fCutMarker in this.CutMarkers)
            {
                if (Utils.IsDoubleEqual(fTimestamp, fCutMarker - fActualWidth + fPosmargin, fPosmargin))
                {
                    this.Cursor = Cursors.SizeWE;
                    return fCutMarker;
                }
            }

            this.Cursor = Cursors.Arrow;

            return -1;
        }

        /// <summary>
        /// Decides whether the trash icon is shown for one marker: never while the mouse is inside
        /// the header. True either in the delete-icon zone, as in checkIsDeleteCutMarkerVisible but
        /// with a 16-pixel band, or within 3 pixels of a point 3 pixels right of the marker line.
        /// </summary>
        protected virtual bool canDeleteCutMarkerVisible(double cutMarker)
        {
            double xMousePos = Mouse.GetPosition(this).X;
            double yMousePos = Mouse.GetPosition(this).Y;
            if (yMousePos > 0 && yMousePos < TrackConstants.HeaderPanelHeight)
            {
                return false;
            }

            double fTimestamp = getTimestampUnderMouseCursor();
            double fCutMarkerMargin = getVirtualPositionFromPixel(3);
            double fPosMargin = getVirtualPositionFromPixel(8);

            // Horizontally inside the delete icon, but shown only while the mouse is also inside
            // the icon's vertical band.
            if (Utils.IsDoubleEqual(fTimestamp, cutMarker + fCutMarkerMargin + fPosMargin, fPosMargin))
            {
                if (yMousePos < TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel ||
                    yMousePos > TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel + 16)
                {
                    return false;
                }
                return true;
            }

            // Mouse on or just right of the marker line itself, at any height below the header.
            if (Utils.IsDoubleEqual(fTimestamp, cutMarker + fCutMarkerMargin, fCutMarkerMargin))
            {
                return true;
            }
            else
            {
                return false;
            }

           
        }

        /// <summary>
        /// Like checkIsMouseOverCutMarker for one given marker, but limited to the band between the
        /// top of the scissor icon and the bottom of the header; sets the SizeWE cursor on a hit.
        /// drawCutMarkers uses it to show the trash icon while the grabber is hovered.
        /// </summary>
        protected virtual bool mouseOverMoveCutMarker(double cutMarker)
        {
           double xMousePos = Mouse.GetPosition(this).X;
            double yMousePos = Mouse.GetPosition(this).Y;
            if (yMousePos < TrackConstants.HeaderPanelHeight - TrackConstants.CutMoveIconHeight - 2 ||
                yMousePos > TrackConstants.HeaderPanelHeight)
            {
                return false;
            }

            double fTimestamp = getTimestampUnderMouseCursor();
            double fActualWidth = getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth) / 2;
            double fPosMargin = getVirtualPositionFromPixel(8);


            if (Utils.IsDoubleEqual(fTimestamp, cutMarker - fActualWidth + fPosMargin, fPosMargin))
            {
                this.Cursor = Cursors.SizeWE;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests the mouse against the grabber box drawn by drawTrackMoveGrabber, so both methods
        /// must share the same geometry. It always returns false during a drag, for tracks that are
        /// not TT_Frag, and while the mouse is in the header.
        /// </summary>
        private bool mouseOverTrackMoveGrabber(Track hoverTrack)
        {
            if (hoverTrack == null || m_trackMoveable || hoverTrack.TrackType != TrackType.TT_Frag)
            {
                return false;
            }
            System.Windows.Point mousePoint = Mouse.GetPosition(this);
            if (mousePoint.Y < TrackConstants.HeaderPanelHeight)
            {
                return false;
            }

            int rowIndex = m_trackManager.GetRowOf(hoverTrack);
            if (rowIndex < 0)
            {
                return false;
            }

            double trackheight = trackActualHeight();
            double trackDuration = hoverTrack.TrackEnd - hoverTrack.TrackStart;
            // The grabber is never wider than the track on screen: a track 1 s long at 10 pixels
            // per second gets a 10-pixel-wide grabber instead of 24.
            double grabberPixelDuration = Math.Min(m_trackMoveGrabberDiameter, getPixelPositionFromVirtual(trackDuration));

            // Moves the mouse into the grabber's own coordinates: vertically centred in the
            // track's row, horizontally centred on the middle of the track. For example, a track
            // 10..20 s with the view from 5 s at 10 pixels per second has its centre at 100
            // pixels, and a 24-pixel grabber covers 88..112.
            mousePoint.Y -= TrackConstants.HeaderPanelHeight + trackheight / 2 + (trackheight + TrackConstants.TrackRowHeightDistance) * rowIndex - m_trackMoveGrabberDiameter / 2;
            mousePoint.X -= getPixelPositionFromVirtual(hoverTrack.TrackStart - m_currentViewRange.From + trackDuration / 2) - (grabberPixelDuration / 2);

            if (mousePoint.X >= 0 && mousePoint.X <= grabberPixelDuration
                && mousePoint.Y >= 0 && mousePoint.Y <= m_trackMoveGrabberDiameter)
            {
                return true; // the mouse is over the move grabber-icon
            }

            return false;
        }


        //---------------- end Mouse-Routines ---------------
        //----------------- start LostControlRoutines -------
        private void TrackEditorCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Updates the selection while the button is held, unless a track or a cut marker is
            // being dragged. It then refreshes cursors, advances any drag preview, widens the row
            // selection, rebuilds TracksInSelection and redraws on every move.
            if (e.LeftButton == MouseButtonState.Pressed && !m_trackMoveable && m_fMoveCutMarker < 0)
            {
                double fTimestamp = getTimestampUnderMouseCursor();
                if (m_selectionRangeRestrictToPoint)
                {
                    // only point selection allowed for the moment
                    m_selectionRange.From = fTimestamp;
                    m_selectionRange.To = fTimestamp;
                }
                else if (m_selectionRange.IsPoint)
                {
                    // changing resize direction
                    if (fTimestamp > m_selectionRange.From)
                    {
                        // A point selection grows toward the side the mouse moved to: right
                        // changes To, left changes From.
                        m_selectionRange.To = fTimestamp;
                    }
                    else
                    {
                        m_selectionRange.From = fTimestamp;
                    }
                }
                else
                {
                    // m_oldTimestamp tells which edge the last step placed. For 2..5 dragged to 5,
                    // then moved back to 4: 4 < 5, From 2 < 4 and old == To, so To becomes 4.
                    // Moving beyond From moves From instead, and any position at or past To sets
                    // To.
                    if (fTimestamp < m_selectionRange.To)
                    {
                        if (m_selectionRange.To < fTimestamp)
                        {
                            m_selectionRange.To = fTimestamp;
                        }
                        if (m_selectionRange.From < fTimestamp && (m_oldTimestamp == m_selectionRange.To))
                        {
                            m_selectionRange.To = fTimestamp;
                        }
                        if (m_selectionRange.From < fTimestamp && (m_oldTimestamp == m_selectionRange.From))
                        {
                            m_selectionRange.From = fTimestamp;
                        }
                        if (m_selectionRange.From > fTimestamp)
                        {
                            m_selectionRange.From = fTimestamp;
                        }
                    }
                    else
                    {
                        m_selectionRange.To = fTimestamp;
                    }
                }

                // Remembered for the exact comparisons above on the next move.
                m_oldTimestamp = fTimestamp;
            }

            // if the Mouse is over the cut-Marker or Track change the cursor
            if (checkMouseInResizeMode()==0 && m_fSelectedCutMarker < 0)
            {
                // Called only for its cursor side effect; the hit result is used only on
                // mouse-down.
                checkIsMouseOverCutMarker();
            }

            // The armed track drag moves the clone; the drop happens on mouse-up.
            if (m_moveTrack != null && m_trackMoveable)
            {
                Cursor = Cursors.Hand;
                moveSelectedTrack();
            }
            // m_hoverTrack comes from the last render. Hovering the grabber shows the move cursor;
            // otherwise a running cut-marker drag advances its preview.
            if (!m_trackMoveable && m_hoverTrack != null && mouseOverTrackMoveGrabber(m_hoverTrack))
            {    
                this.Cursor = Cursors.SizeAll;
            }
            else if (m_fMoveCutMarker >= 0)
            {
                moveSelectedCutMarker();
            }

            // A range drag selects every row between the anchor row and the row under the mouse,
            // in ascending order; leaving all rows keeps the last set.
            if (!m_selectionRange.IsPoint && e.LeftButton == MouseButtonState.Pressed)
            {
                int mouseRowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
                if (mouseRowIndex >= 0)
                {
                    List<int> allSelectedRowIndex = checkAllSelectedRows(m_firstSelectedRow, mouseRowIndex);
                    SelectedRows = allSelectedRowIndex;
                }
            }

            // Runs on every move, even without a button, so TracksInSelection and the tool control
            // follow the mouse.
            updateTracksInSelectionList();
            if (m_trackToolControl != null)
            {
                m_trackToolControl.Update();  // no rows selected so the control should have no content
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Snaps a time to the selection edges. The offset is edge minus time, and it counts when
        /// it is smaller than SnapDelta on screen. For a point only From is tried; otherwise From
        /// is tried before To. An element at 12.3 s near a selection starting at 12.0 s gets -0.3
        /// s, which is 3 pixels at 10 pixels per second.
        /// </summary>
        private bool testSnapToSelectionRange(double fTime, out double fResultOffset)
        {
            fResultOffset = m_selectionRange.From - fTime;
            if (getPixelPositionFromVirtual(Math.Abs(fResultOffset)) < TrackConstants.SnapDelta)
            {
                return true;
            }
            if (m_selectionRange.IsPoint)
            {
                return false;
            }
            fResultOffset = m_selectionRange.To - fTime;
            if (getPixelPositionFromVirtual(Math.Abs(fResultOffset)) < TrackConstants.SnapDelta)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps the start, and for a positive duration also the end, of an element to the start or
        /// end of any track in any row, the dragged original included. The first track in row order
        /// within SnapDelta pixels wins, not the closest one, and fResultOffset then holds its
        /// offset.
        /// </summary>
        private bool testSnapToTracks(double fStartTime, double fDuration, out double fResultOffset)
        {
            fResultOffset = 0;

            int nRowCount = m_trackManager.GetRowCount();
            if (nRowCount < 1)
            {
                return false;
            }
            // With zero or negative duration, fEndTime stays at or below zero and the end tests
            // below are skipped; otherwise it becomes start + duration.
            double fEndTime = fDuration;
            if (fDuration > 0) // not a point
            {
                fEndTime += fStartTime;
            }

            for (int nRow = 0; nRow < nRowCount; nRow++)
            {
                foreach (Track track in m_trackManager.GetRow(nRow))
                {
                    fResultOffset = track.TrackStart - fStartTime;
                    if (getPixelPositionFromVirtual(Math.Abs(fResultOffset)) < TrackConstants.SnapDelta)
                    {
                        return true;
                    }
                    fResultOffset = track.TrackEnd - fStartTime;
                    if (getPixelPositionFromVirtual(Math.Abs(fResultOffset)) < TrackConstants.SnapDelta)
                    {
                        return true;
                    }
                    
                    if (fEndTime > 0) // not a point
                    {
                        fResultOffset = track.TrackStart - fEndTime;

                        if (getPixelPositionFromVirtual(Math.Abs(fResultOffset)) < TrackConstants.SnapDelta)
                        {
                            return true;
                        }

                        fResultOffset = track.TrackEnd - fEndTime;
                        if (getPixelPositionFromVirtual(Math.Abs(fResultOffset)) < TrackConstants.SnapDelta)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Offset in seconds to add to an element's start so it lines up with a nearby edge.
        /// Holding only Ctrl turns snapping off; Ctrl combined with other modifiers does not. The
        /// order is start to selection, end to selection, then tracks, so the selection always
        /// takes priority.
        /// </summary>
        private double getSnapOffset(double fElementStartTime, double fElementDuration)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                return 0;
            }

            double fResultOffset = 0;
            if (testSnapToSelectionRange(fElementStartTime, out fResultOffset))
            {
                return fResultOffset;
            }
            if (fElementDuration > 0 && testSnapToSelectionRange(fElementStartTime + fElementDuration, out fResultOffset))
            {
                return fResultOffset;
            }

            if (testSnapToTracks(fElementStartTime, fElementDuration, out fResultOffset))
            {
                return fResultOffset;
            }

            return 0;
        }

        /// <summary>
        /// Moves the preview by the mouse travel since the last step plus a snap offset, and never
        /// before 0. Because the reference moves on by the offset too, the next delta takes it out
        /// again, so snaps don't add up: apart from the clamp, the start always equals the original
        /// start plus the total travel plus the latest offset.
        /// </summary>
        private void moveSelectedTrack()
        {
            double fTimestamp = getTimestampUnderMouseCursor();
            double fDiff = fTimestamp - m_selectedTrackDownPos;
            double fOffset = getSnapOffset(Math.Max(0, m_moveTrack.TrackStart + fDiff), m_moveTrack.Duration);
            m_moveTrack.TrackStart = Math.Max(0,m_moveTrack.TrackStart + fDiff + fOffset);
            m_selectedTrackDownPos = fTimestamp + fOffset;
        }

        /// <summary>
        /// The same delta scheme as moveSelectedTrack, without snapping; the preview stays at 0 or
        /// later and is written to the marker list only on mouse-up.
        /// </summary>
        protected virtual void moveSelectedCutMarker()
        {
            double fTimestamp = getTimestampUnderMouseCursor();
            double fDiff = fTimestamp - m_fSelectedCutMarkerDownPos;
            m_fMoveCutMarker = Math.Max(0, m_fMoveCutMarker + fDiff);
            m_fSelectedCutMarkerDownPos = fTimestamp;
        }

        /// <summary>
        /// First track, scanning rows in order, whose span includes the mouse time and whose row is
        /// the one under the mouse. The bounds are inclusive, so where two tracks touch, the one
        /// listed first wins.
        /// </summary>
        private Track findTrackOnMousePosition()
        {
            double yMousePos = Mouse.GetPosition(this).Y;
            double fTimestamp = getTimestampUnderMouseCursor();


            // iterate over all tracks
            int nRowCount = m_trackManager.GetRowCount();
            for (int nRow = 0; nRow < nRowCount; nRow++)
            {
                foreach (Track track in m_trackManager.GetRow(nRow))
                {
                    if ((track.TrackStart <= fTimestamp) &&
                        (track.TrackEnd >= fTimestamp) &&
                        (nRow == getTracksEditorRowIndex(yMousePos))
                        )
                    {
                        return track;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Like findTrackOnMousePosition but at the selection start and without checking rows, so
        /// the first row that has a track covering that time wins.
        /// </summary>
        public Track FindTrackOnSelectionPosition()
        {
            double fTimestamp = this.SelectionRange.From;


            // iterate over all tracks
            int nRowCount = m_trackManager.GetRowCount();
            for (int nRow = 0; nRow < nRowCount; nRow++)
            {
                foreach (Track track in m_trackManager.GetRow(nRow))
                {
                    if ((track.TrackStart <= fTimestamp) &&
                        (track.TrackEnd >= fTimestamp))
                    {
                        return track;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// drawTracks calls this for every track on each render to find m_hoverTrack; the span
        /// bounds are inclusive.
        /// </summary>
        private bool trackUnderMousePosition(Track track, int rowIndex)
        {
            double yMousePos = Mouse.GetPosition(this).Y;
            double fTimestamp = getTimestampUnderMouseCursor();


            if ((track.TrackStart <= fTimestamp) &&
                (track.TrackEnd >= fTimestamp) &&
                (rowIndex == getTracksEditorRowIndex(yMousePos))
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pixel Y range of the given row, but only while the mouse time lies inside the track's
        /// span; otherwise a default Range is returned. Row n spans Header + n*(h + gap) to that
        /// plus h, where h is trackActualHeight.
        /// </summary>
        private Range trackHeightRange(Track track, int rowIndex)
        {
            double yMousePos = Mouse.GetPosition(this).Y;
            double fTimestamp = getTimestampUnderMouseCursor();


            if ((track.TrackStart <= fTimestamp) &&
                (track.TrackEnd >= fTimestamp))
            {
                double trackheight = trackActualHeight();
                double curRowTop = TrackConstants.HeaderPanelHeight;

                for (int nRow = 0; nRow < m_trackManager.GetRowCount(); nRow++)
                {
                    Range newrange = new Range();
                    newrange.From = curRowTop;
                    curRowTop += trackheight;
                    newrange.To = curRowTop;
                    curRowTop += TrackConstants.TrackRowHeightDistance;

                    if (nRow == rowIndex)
                    {
                        return newrange;
                    }
                }
            }
            Range newEmptyRange = new Range();
            return newEmptyRange;
        }

        /// <summary>
        /// Pixel Y span of the selected rows, from the top of the lowest index down through as many
        /// rows as the list holds. It assumes they are contiguous, which checkAllSelectedRows
        /// ensures. An empty list gives the whole area below the header.
        /// </summary>
        private Range getSelectedRowHeight(List<int> list)
        {
            double trackheight = trackActualHeight();
            double curRowTop = TrackConstants.HeaderPanelHeight;
            Range allSelectedRows = new Range();
            allSelectedRows.From = TrackConstants.HeaderPanelHeight;
            allSelectedRows.To = this.ActualHeight;
            if (list.Count == 0)
            {
                return allSelectedRows;
            }
            // Sorts the caller's list in place, which here is SelectedRows itself.
            list.Sort();
            int firstidex = list[0];

            for (int nRow = 0; nRow < m_trackManager.GetRowCount(); nRow++)
            {
                allSelectedRows.From = curRowTop;
                curRowTop += trackheight;
                allSelectedRows.To = curRowTop;
                curRowTop += TrackConstants.TrackRowHeightDistance;
                if (firstidex == nRow)
                {
                    break; //break the first loop because we have found our row
                }
            }

            // Each further row adds one row height and one gap. With a 40-pixel header, rows 100
            // high, a 10-pixel gap and rows [1,2], the first loop gives 150..250 and this one
            // extends the span to 360.
            for (int selectedRows = 1; selectedRows < list.Count; selectedRows++)
            {
                curRowTop += trackheight;
                allSelectedRows.To = curRowTop;
                curRowTop += TrackConstants.TrackRowHeightDistance;
            }
                   

            return allSelectedRows;
        }
        /// <summary>
        /// Maps a Y pixel to a row index by walking the rows from below the header, skipping the
        /// gaps. The header, a gap or anything below the last row gives -1.
        /// </summary>
        private int getTracksEditorRowIndex(double mouseYPosition)
        {
            double trackA_height = trackActualHeight();
            int foundRowIndex = -1;

            Range currentrange = new Range();
            currentrange.From = TrackConstants.HeaderPanelHeight;
            for (int nRow = 0; nRow < m_trackManager.GetRowCount(); nRow++)
            {
                currentrange.To = currentrange.From + trackA_height;
                if (currentrange.Contains(mouseYPosition))
                {
                    foundRowIndex = nRow;
                    break;
                }
                currentrange.From = currentrange.To + TrackConstants.TrackRowHeightDistance;
            }
            return foundRowIndex;
        }
        /// <summary>
        /// generates all rowI nidces which are selected for drawing with a different row brush.
        /// furthermore the list is sorted in accending order
        /// </summary>
        /// <param name="firstSelectedRow">the first selected Rowindex ints</param>
        /// <param name="lastselectedRow">the rowindex on which the mouse-Y-position is being released </param>
        /// <returns>a sorted list containing all rowindex which are in Between first and the lastselectedRow</returns>
        private List<int> checkAllSelectedRows(int firstSelectedRow, int lastselectedRow)
        {
            // For example, an anchor of 3 and a current row of 1 give [1, 2, 3]. An anchor of -1
            // gives a list that starts at -1, which the callers skip.
            List<int> allSelectedRowIndices = new List<int>();
            int loopfirst = firstSelectedRow;
            int loopSecond = lastselectedRow;

            if (lastselectedRow < firstSelectedRow)
            {
                loopfirst = lastselectedRow;
                loopSecond = firstSelectedRow;
            }
            for (; ; )
            {
                allSelectedRowIndices.Add(loopfirst);
                loopfirst++;
                if (loopfirst > loopSecond)
                    break;
            }

            return allSelectedRowIndices;
        }
        /// <summary>
        /// The mouse X turned into a timeline time: view start + x / zoom. At 10 pixels per second
        /// with the view starting at 30 s, x = 50 gives 35 s.
        /// </summary>
        protected double getTimestampUnderMouseCursor()
        {
            double xMousePos = Mouse.GetPosition(this).X;
            return m_currentViewRange.From + getVirtualPositionFromPixel(xMousePos);
        }

        public double GetCurrentTimestamp()
        {
            return getTimestampUnderMouseCursor();
        }

        public double PointToTimeStamp(Point pt)
        {
            return m_currentViewRange.From + getVirtualPositionFromPixel(pt.X);
        }

        /// <summary>
        /// Returns the raw From without normalising, so during a reversed drag it can be the later
        /// end.
        /// </summary>
        public double GetTimestamp()
        {
            return m_selectionRange.From;
        }

        /// <summary>
        /// Two-digit output for the clock labels: 7 gives "07", 42 stays "42".
        /// </summary>
        private string padByZero(int nValue)
        {
            if (nValue < 10)
            {
                return "0" + nValue.ToString();
            }
            else
            {
                return nValue.ToString();
            }
        }

        /// <summary>
        /// Builds the zoom bands from fine to coarse (pixels per second: grid line / label spacing
        /// in seconds): above 140: 0.1/1, 80-140: 0.5/1, 15-80: 1/10, 5-15: 10/30, 1.75-5: 30/60,
        /// 0.4-1.75: 60/300, below 0.4: 120/600. At 100 pixels per second, lines are 50 pixels
        /// apart and labels 100.
        /// </summary>
        private void initGridGeneratorTypes()
        {
            m_gridGeneratorTypes = new List<GridGeneratorType>();
            GridGeneratorType gridGenerator = new GridGeneratorType();
            gridGenerator.FromFactor = 140;
            gridGenerator.ToFactor = double.MaxValue;
            gridGenerator.TextSpacing = 1;
            gridGenerator.GridLineSpacing = 0.1;
            // Labels under a minute as whole seconds ("7s") and under an hour as mm:ss, so 75 s
            // gives "01:15".
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                if (fTimestamp < 60)
                {
                    return ((int)fTimestamp).ToString() + "s";
                }
                else if (fTimestamp < 3600)
                {
                    double nMinutes = Math.Truncate(fTimestamp / 60);
                    double nSeconds = fTimestamp - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds);
                }
                else
                {
                    double nHours = Math.Truncate(fTimestamp / 3600);
                    double nSeconds1 = fTimestamp - nHours * 3600;
                    double nMinutes = Math.Truncate(nSeconds1 / 60);
                    double nSeconds2 = nSeconds1 - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
                }
            };


            m_gridGeneratorTypes.Add(gridGenerator);
            gridGenerator = new GridGeneratorType();
            // Same label format as the finest band, with grid lines every half second.
            gridGenerator.FromFactor = 80;
            gridGenerator.ToFactor = 140;
            gridGenerator.TextSpacing = 1;
            gridGenerator.GridLineSpacing = 0.5;
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                if (fTimestamp < 60)
                {
                    return ((int)fTimestamp).ToString() + "s";
                }
                else if (fTimestamp < 3600)
                {
                    double nMinutes = Math.Truncate(fTimestamp / 60);
                    double nSeconds = fTimestamp - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds);
                }
                else
                {
                    double nHours = Math.Truncate(fTimestamp / 3600);
                    double nSeconds1 = fTimestamp - nHours * 3600;
                    double nMinutes = Math.Truncate(nSeconds1 / 60);
                    double nSeconds2 = nSeconds1 - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
                }
            };
            m_gridGeneratorTypes.Add(gridGenerator);

            gridGenerator = new GridGeneratorType();
            // Labels every 10 s, always as mm:ss, so 10 s appears as "00:10".
            gridGenerator.FromFactor = 15;
            gridGenerator.ToFactor = 80;
            gridGenerator.TextSpacing = 10;
            gridGenerator.GridLineSpacing = 1;
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                if (fTimestamp < 3600)
                {
                    double nMinutes = Math.Truncate(fTimestamp / 60);
                    double nSeconds = fTimestamp - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds);
                }
                else
                {
                    double nHours = Math.Truncate(fTimestamp / 3600);
                    double nSeconds1 = fTimestamp - nHours * 3600;
                    double nMinutes = Math.Truncate(nSeconds1 / 60);
                    double nSeconds2 = nSeconds1 - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
                }
            };
            m_gridGeneratorTypes.Add(gridGenerator);

            gridGenerator = new GridGeneratorType();
            // From one hour on, the label gets hours: 3725 s gives "01:02:05".
            gridGenerator.FromFactor = 5;
            gridGenerator.ToFactor = 15;
            gridGenerator.TextSpacing = 30;
            gridGenerator.GridLineSpacing = 10;
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                if (fTimestamp < 3600)
                {
                    double nMinutes = Math.Truncate(fTimestamp / 60);
                    double nSeconds = fTimestamp - nMinutes * 60;
                    return padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds);
                }
                else
                {
                    double nHours = Math.Truncate(fTimestamp / 3600);
                    double nSeconds1 = fTimestamp - nHours * 3600;
                    double nMinutes = Math.Truncate(nSeconds1 / 60);
                    double nSeconds2 = nSeconds1 - nMinutes * 60;
                    return padByZero((int)nHours) + ":" + padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
                }
            };
            m_gridGeneratorTypes.Add(gridGenerator);

            gridGenerator = new GridGeneratorType();
            // From this band on, labels are always hh:mm:ss, so 90 s gives "00:01:30".
            gridGenerator.FromFactor = 1.75;
            gridGenerator.ToFactor = 5;
            gridGenerator.TextSpacing = 60;
            gridGenerator.GridLineSpacing = 30;
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                double nHours = Math.Truncate(fTimestamp / 3600);
                double nSeconds1 = fTimestamp - nHours * 3600;
                double nMinutes = Math.Truncate(nSeconds1 / 60);
                double nSeconds2 = nSeconds1 - nMinutes * 60;
                return padByZero((int)nHours) + ":" + padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
            };
            m_gridGeneratorTypes.Add(gridGenerator);

            gridGenerator = new GridGeneratorType();
            gridGenerator.FromFactor = 0.4;
            gridGenerator.ToFactor = 1.75;
            gridGenerator.TextSpacing = 300;
            gridGenerator.GridLineSpacing = 60;
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                double nHours = Math.Truncate(fTimestamp / 3600);
                double nSeconds1 = fTimestamp - nHours * 3600;
                double nMinutes = Math.Truncate(nSeconds1 / 60);
                double nSeconds2 = nSeconds1 - nMinutes * 60;
                return padByZero((int)nHours) + ":" + padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
            };
            m_gridGeneratorTypes.Add(gridGenerator);

            gridGenerator = new GridGeneratorType();
            // Coarsest band and fallback of getGridGenerator; FromFactor 0 still needs a strictly
            // positive zoom to match directly.
            gridGenerator.FromFactor = 0;
            gridGenerator.ToFactor = 0.4;
            gridGenerator.TextSpacing = 600;
            gridGenerator.GridLineSpacing = 120;
            gridGenerator.TextForTimestamp = delegate (double fTimestamp)
            {
                double nHours = Math.Truncate(fTimestamp / 3600);
                double nSeconds1 = fTimestamp - nHours * 3600;
                double nMinutes = Math.Truncate(nSeconds1 / 60);
                double nSeconds2 = nSeconds1 - nMinutes * 60;
                return padByZero((int)nHours) + ":" + padByZero((int)nMinutes) + ":" + padByZero((int)nSeconds2);
            };
            m_gridGeneratorTypes.Add(gridGenerator);
        }
        /// <summary>
        /// Reports the visible range and the end of the last track, so a scrollbar can set its
        /// position and size.
        /// </summary>
        internal delegate void ScrollbarRangeChangedEventHandler(TrackEditorCanvas sender, Range viewableRange, double fMax);
        internal event ScrollbarRangeChangedEventHandler ScrollbarRangeChanged;
        /// <summary>
        /// Called through updateScrollbar after resizing, zooming and collection changes.
        /// </summary>
        private void fireScrollbarRangeChanged(double fMax)
        {
            if (ScrollbarRangeChanged != null)
            {
                ScrollbarRangeChanged(this, m_currentViewRange, fMax);
            }
        }
        /// <summary>
        /// Zooms in for a positive wheel delta and out otherwise, keeping the time under the mouse
        /// at the same screen position.
        /// </summary>
        private void EditorControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            if (e.Delta > 0)
            {
                this.doZoom(true, getTimestampUnderMouseCursor());
            }
            else
            {
                this.doZoom(false, getTimestampUnderMouseCursor());
            }
        }

        /// <summary>
        /// Keeps the zoom within 0.17..500 pixels per second, so getVirtualPositionFromPixel never
        /// divides by zero.
        /// </summary>
        private void clipZoomFactorX()
        {
            if (m_fZoomFactorX < 0.17)
            {
                m_fZoomFactorX = 0.17;
            }
            if (m_fZoomFactorX > 500)
            {
                m_fZoomFactorX = 500;
            }
        }

        private void EditorControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Setting it moves the view start to a multiple of one pixel's time while keeping the
        /// visible width: at 10 pixels per second, 3.47 becomes 3.4. It does not raise
        /// ScrollbarRangeChanged.
        /// </summary>
        internal double ScrollbarOffset
        {
            get
            {
                return m_currentViewRange.From;
            }
            set
            {
                double fIncrement = getIncrement();
                double newFrom = Math.Truncate(value / fIncrement) * fIncrement;
                double newDiff = m_currentViewRange.To - m_currentViewRange.From;
                m_currentViewRange.From = newFrom;
                m_currentViewRange.To = newFrom + newDiff;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Selects from 0 to the end of the last track; with no tracks this is the point 0.
        /// </summary>
        public void MarkAll()
        {
            double maxVirtualWidth = getMaxVirtualWidth();
            m_selectionRange.From = 0;
            m_selectionRange.To = maxVirtualWidth;
            InvalidateVisual();
        }

        /// <summary>
        /// Fits all tracks into the width with 10 pixels to spare: a last end of 200 s on a
        /// 1010-pixel canvas gives 5 pixels per second. With no tracks the division gives infinity,
        /// which the clip brings down to 500.
        /// </summary>
        public void ZoomAll()
        {
            double maxVirtualWidth = getMaxVirtualWidth();
            m_fZoomFactorX = (ActualWidth - 10) / maxVirtualWidth;
            clipZoomFactorX();

            m_currentViewRange.From = 0;
            updateViewRange(this.ActualWidth);
            InvalidateVisual();
        }

        public double GetMaxDuration()
        {
            return this.getMaxVirtualWidth();
        }
        /// <summary>
        /// The vertical scale is set from the whole height here; drawing passes recompute it per
        /// row with trackActualHeight.
        /// </summary>
        private void EditorControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_fZoomFactorY = (e.NewSize.Height - TrackConstants.HeaderPanelHeight) / 2;

            updateViewRange(e.NewSize.Width);

            InvalidateVisual();
        }

        /// <summary>
        /// Recomputes the view end from the pixel width at the current zoom, leaving the start as
        /// it is, then informs the scrollbar.
        /// </summary>
        private void updateViewRange(double fWidth)
        {
            double width = getVirtualPositionFromPixel(fWidth);
            m_currentViewRange.To = m_currentViewRange.From + width;
            updateScrollbar();
        }

        /// <summary>
        /// End of the timeline: the largest TrackEnd over all rows, or 0 when there are no tracks.
        /// It caps selections, marker moves and ZoomAll.
        /// </summary>
        protected double getMaxVirtualWidth()
        {
            double fMaxTimestamp = 0;
            int nRowCount = m_trackManager.GetRowCount();
            for (int nRow = 0; nRow < nRowCount; nRow++)
            {
                foreach (Track track in m_trackManager.GetRow(nRow))
                {
                    fMaxTimestamp = Math.Max(fMaxTimestamp, track.TrackEnd);
                }
            }
            return fMaxTimestamp;
        }

        /// <summary>
        /// Seconds to pixels: 2.5 s at 10 pixels per second is 25 pixels. Callers subtract the view
        /// start first for screen positions.
        /// </summary>
        protected double getPixelPositionFromVirtual(double fVirtual)
        {
            return fVirtual * m_fZoomFactorX;
        }

        /// <summary>
        /// Pixels to seconds, the inverse of getPixelPositionFromVirtual.
        /// </summary>
        protected double getVirtualPositionFromPixel(double fPixelPosition)
        {
            return fPixelPosition / m_fZoomFactorX;
        }

        private void updateScrollbar()
        {
            fireScrollbarRangeChanged(getMaxVirtualWidth());
        }

        public TrackEditorManager TrackManager
        {
            get
            {
                return m_trackManager;
            }
        }

        public Track SelectedTrack
        {
            get
            {
                return m_selectedTrack;
            }
            set
            {
                if (value == m_selectedTrack)
                {
                    return;
                }
                m_selectedTrack = value;
            }
        }
        /// <summary>
        /// Reads and replaces the manager's marker list; marker positions are compared by exact
        /// value throughout this class.
        /// </summary>
        public List<double> CutMarkers
        {
            get
            {
                return m_trackManager.CutMarkers;
            }
            set
            {
                m_trackManager.CutMarkers = value;
            }
        }

        /// <summary>
        /// Track edits can change the timeline end, so the scrollbar is refreshed before redrawing.
        /// </summary>
        private void m_trackManager_CollectionChanged()
        {
            updateScrollbar();
            InvalidateVisual();
        }

        /// <summary>
        /// Seconds covered by one pixel; the drawing and AutoCutMarker loops step by this amount.
        /// </summary>
        private double getIncrement()
        {
            return 1.0 / m_fZoomFactorX;
        }

        /// <summary>
        /// Draws the layers back to front, then manages the internal tool control. m_hoverTrack is
        /// recomputed inside drawTracks, so the grabber, the label and the tool control all use
        /// this render's hover result.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            drawBackground(dc);
            drawGrid(dc);
            drawTracks(dc);
            drawSelectedTrack(dc);
            // During a drag the preview replaces the grabber; without a drag the grabber follows
            // the hover track.
            if (!OnlySingleRow)
            {
                if (m_trackMoveable)
                {
                    // we are currently dragging a track to another position
                    drawMovingTrack(dc);
                }
                else
                {
                    // we didn't start dragging the track yet, but the mouse is above it
                    drawTrackMoveGrabber(dc);
                }
            }
            drawSelectionRange(dc);
            drawPlayerMarker(dc);
            drawCutMarkers(dc);
            if (m_bMouseInControl)
            {
                drawSelectionCursor(dc);
            }
            // An internal control is placed at the hover track's left edge, or at the view's left
            // edge if the track starts earlier, 2 pixels inside its row. An external control is
            // never touched here.
            if (m_hoverTrack != null && !OnlySingleRow)
            {
                if (m_trackToolControl == null || !m_trackToolControl.IsExternal)
                {
                    if (m_trackToolControl == null)
                    {
                        fixSelectionRange();
                        Range heightRange = trackHeightRange(m_hoverTrack, m_trackManager.GetRowOf(m_hoverTrack));
                        // A track that starts left of the view would put the control off screen,
                        // so it is pinned to x = 0.
                        double fTrackOffsetX = m_hoverTrack.TrackStart - m_currentViewRange.From;
                        if (m_hoverTrack.TrackStart < m_currentViewRange.From)
                        {
                            fTrackOffsetX = 0;
                        }
                        m_trackToolControl = new Pages.Editor.TrackToolControl(this, m_hoverTrack,
                            getPixelPositionFromVirtual(fTrackOffsetX) + 2, heightRange.From + 2);
                        this.Children.Add(m_trackToolControl);
                    }
                    else
                    {
                        // The control can ask to be rebuilt, for example when its content changed.
                        if (m_trackToolControl.RefreshControl())
                        {
                            m_refreshTrackToolControl = true;
                        }
                        // Rebuilds the control when a refresh is pending, or when the mouse is not
                        // on it and it shows a different track than the one hovered now.
                        if (m_refreshTrackToolControl || (!m_trackToolControl.IsMouseOver && !m_trackToolControl.IsTrackSelected(m_hoverTrack)))
                        {
                            Children.Remove(m_trackToolControl);
                            fixSelectionRange();
                            double fTrackOffsetX = m_hoverTrack.TrackStart - m_currentViewRange.From;
                            if (m_hoverTrack.TrackStart < m_currentViewRange.From)
                            {
                                fTrackOffsetX = 0;
                            }
                            Range heightRange = trackHeightRange(m_hoverTrack, m_trackManager.GetRowOf(m_hoverTrack));
                            m_trackToolControl = new Pages.Editor.TrackToolControl(this, m_hoverTrack,
                                getPixelPositionFromVirtual(fTrackOffsetX) + 2, heightRange.From + 2);
                            this.Children.Add(m_trackToolControl);
                            m_refreshTrackToolControl = false;
                        }
                    }
                }
            }
            else if (m_trackToolControl != null && !m_trackToolControl.IsExternal)
            {
                // With no hover track, an internal control is removed once a refresh is pending or
                // the mouse is no longer on it, so it stays while the user works with it.
                if (m_trackToolControl.RefreshControl())
                {
                    m_refreshTrackToolControl = true;
                }
                if (m_refreshTrackToolControl || !m_trackToolControl.IsMouseOver)
                {
                    this.Children.Remove(m_trackToolControl);
                    m_trackToolControl = null;
                    m_refreshTrackToolControl = false;
                }
            }
        }

        /// <summary>
        /// Draws the waveform of every visible TT_Frag track as one filled bar per screen pixel,
        /// mirrored around the centre line of its row. Along the way it sets m_hoverTrack, outlines
        /// the hovered track with its name, and during a drag marks in red the tracks that would
        /// overlap the preview.
        /// </summary>
        private void drawTracks(DrawingContext dc)
        {
            // update y-zoom factor
            double fValueDiff = trackActualHeight();
            // Amplitudes are scaled by half the row height, so a value of 1.0 fills the row.
            m_fZoomFactorY = fValueDiff / 2.0;


            double fIncrement = getIncrement();
            double fPixelIncrement = getPixelPositionFromVirtual(fIncrement);
            // Number of amplitude values that one pixel covers; at least 1, so zoomed-in views
            // reuse one value for several pixels.
            int nValueIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nValueIncrement < 1)
            {
                nValueIncrement = 1;
            }

            // iterate over all tracks
            bool tracksUnderMouse = false;
            // Cleared before the loop; if several tracks are under the mouse, the last one drawn
            // remains the hover track.
            m_hoverTrack = null;

            int nRowCount = m_trackManager.GetRowCount();
            for (int nRow = 0; nRow < nRowCount; nRow++)
            {
                foreach (Track track in m_trackManager.GetRow(nRow))
                {
                    // Runs before the type and visibility checks, so hidden or non-waveform tracks
                    // can still become the hover track.
                    tracksUnderMouse = trackUnderMousePosition(track, nRow);
                    if (tracksUnderMouse)
                    {
                        m_hoverTrack = track;
                    }

                    // Origin at the row's vertical centre: Header + h/2 + n*(h + gap). Both pushes
                    // must be popped on every path to keep the transform stack balanced.
                    dc.PushTransform(new TranslateTransform(
                        0,
                        TrackConstants.HeaderPanelHeight + fValueDiff / 2 + (fValueDiff + TrackConstants.TrackRowHeightDistance) * nRow));
                    dc.PushTransform(new ScaleTransform(1, m_fZoomFactorY, 0, 0));

                    if (track.TrackType != TrackType.TT_Frag)
                    {
                        dc.Pop();
                        dc.Pop();
                        continue;
                    }

                    // is this track visible
                    if (track.TrackEnd < m_currentViewRange.From || track.TrackStart > m_currentViewRange.To)
                    {
                        // The track lies fully outside the visible span and has nothing to draw.
                        dc.Pop();
                        dc.Pop();
                        continue;
                    }

                    float[] aValues = track.LeftChannelAmplitudes.ToArray();
                    if (aValues.Length != 0)
                    {
                        // Drawing starts at the later of track start and view start and ends at
                        // the earlier of track end and view end, one pixel per step.
                        double fPos = Math.Max(track.TrackStart, m_currentViewRange.From);
                        while (fPos < Math.Min(m_currentViewRange.To, track.TrackEnd))
                        {
                            // determine Volume Factor for this track
                            double fVolumeFact = getVolumeFactorForTrack(track, fPos);

                            // determine Value
                            double fCurrentPixelPosition = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                            int nCurrentValueIndex = -1;
                            double fRelPos = fPos - track.TrackStart;
                            // At the exact track start the index stays -1 and that column is
                            // skipped.
                            if (fRelPos > 0)
                            {
                                // SourceStartTime shifts into the source audio: at 2 s into a
                                // track trimmed to start 5 s into its source, the value at 7 s /
                                // TrackValueInterval is used. The amplitudes are resampled for the
                                // speed, so the source start is divided by it.
                                nCurrentValueIndex = (int)((fRelPos + track.SourceStartTime / track.SpeedFactor) / TrackConstants.TrackValueInterval);
                            }
                            if (nCurrentValueIndex >= 0 && nCurrentValueIndex < aValues.Length)
                            {
                                double fValue = getVolumeFactorForPosition(aValues, nCurrentValueIndex, nValueIncrement);
                                fValue *= fVolumeFact;
                                // The bar spans -value..+value before scaling, so its height in
                                // pixels is 2 * value * half-height.
                                dc.DrawRectangle(m_solidColorBrush, null, new Rect(new Point(fCurrentPixelPosition, -fValue), new Point(fCurrentPixelPosition + fPixelIncrement, fValue)));
                            }

                            fPos += fIncrement;
                        }
                    }

                    // Removes only the vertical scale; the outline and the label below are drawn
                    // in pixels around the row centre.
                    dc.Pop();
                    if (!OnlySingleRow)
                    {
                        if (tracksUnderMouse)
                        {
                            // mouse is in this track -- draw borders
                            Range heightRange = trackHeightRange(track, nRow);
                            // The border is the full row height, centred on the row, because the
                            // translate is still active.
                            double fHeight = heightRange.To - heightRange.From;
                            double fRectStart = getPixelPositionFromVirtual(track.TrackStart - m_currentViewRange.From);

                            Pen borderPen = new Pen(m_solidColorBrush, 2);
                            borderPen.DashStyle = DashStyles.Dash;

                            dc.DrawRectangle(null, borderPen,
                                new Rect(fRectStart,
                                -fHeight / 2,
                                getPixelPositionFromVirtual(track.TrackEnd - track.TrackStart),
                                fHeight));

                            string strTrackName = Peru.Pathes.GetFileNameWithoutExtension(track.Uri);
                            // Long names are cut to m_trackNameMaxChars characters plus "...".
                            if (strTrackName.Length > m_trackNameMaxChars)
                            {
                                strTrackName = strTrackName.Substring(0, m_trackNameMaxChars) + "...";
                            }
                            FormattedText formattedText = new FormattedText(
                                strTrackName,
                                CultureInfo.CurrentCulture,
                                CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                                m_trackNameFont,
                                m_trackNameFontSizePt * 96.0 / 72.0,
                                m_trackNameBrush,
                                VisualTreeHelper.GetDpi(this).PixelsPerDip);




                            // Moves the label inside the 2-pixel dashed border.
                            fRectStart = fRectStart + borderPen.Thickness / 2;



                            // Text top so that its bottom sits m_trackNameMargin above the lower
                            // edge of the row: with a row 100 high, a 4-pixel margin and text 12
                            // high, y = 50 - 4 - 12 = 34 below the centre.
                            fHeight = (fHeight / 2) - m_trackNameMargin - formattedText.Height;
    

                            dc.DrawRectangle(
                                m_trackNameBgBrush,
                                null,
                                new Rect(fRectStart,
                                fHeight - borderPen.Thickness / 2,
                                formattedText.Width + 2 * m_trackNameMargin,
                                formattedText.Height + m_trackNameMargin
                                )
                            );

                            dc.DrawText(
                                formattedText,
                                new Point(
                                    fRectStart + m_trackNameMargin,
                                    fHeight)
                                    );
                      }

                        // During a drag, in the row under the mouse, each other track that
                        // overlaps the preview gets a red dashed border.
                        if (m_moveTrack != null && m_trackMoveable)
                        {
                            int rowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
                            if (nRow == rowIndex && track != m_selectedTrack)
                            {
                                if (m_trackManager.CheckTrackOverlapes(track, m_moveTrack))
                                {
                                    double fHeight = fValueDiff;
                                    double fRectStart = getPixelPositionFromVirtual(track.TrackStart - m_currentViewRange.From);

                                    Pen borderPen = new Pen(Brushes.Red, 2);
                                    borderPen.DashStyle = DashStyles.Dash;

                                    dc.DrawRectangle(null, borderPen,
                                        new Rect(fRectStart,
                                        -fHeight / 2,
                                        getPixelPositionFromVirtual(track.TrackEnd - track.TrackStart),
                                        fHeight));
                                }
                            }
                        }
                    }
                    // Pops the row translate that every path above leaves in place.
                    dc.Pop();
                }
            }
        }

        /// <summary>
        /// Draws the drag preview in the orange move colour in the row under the mouse, where the
        /// drop would place it, with a dashed border; outside any row nothing is drawn.
        /// </summary>
        private void drawMovingTrack(DrawingContext dc)
        {
            if (m_moveTrack == null)
            {
                return;
            }
            // update y-zoom factor
            double fValueDiff = trackActualHeight();
            m_fZoomFactorY = fValueDiff / 2.0;


            double fIncrement = getIncrement();
            double fPixelIncrement = getPixelPositionFromVirtual(fIncrement);
            int nValueIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nValueIncrement < 1)
            {
                nValueIncrement = 1;
            }

            // The preview follows the row under the mouse, not the original row of the track.
            int rowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
            if (rowIndex < 0)
            {
                return;
            }
            dc.PushTransform(new TranslateTransform(
                0,
                TrackConstants.HeaderPanelHeight + fValueDiff / 2 + (fValueDiff + TrackConstants.TrackRowHeightDistance) * rowIndex));
            dc.PushTransform(new ScaleTransform(1, m_fZoomFactorY, 0, 0));

            if (m_moveTrack.TrackType != TrackType.TT_Frag)
            {
                dc.Pop();
                dc.Pop();
                return;
            }

            // is this track visible
            if (m_moveTrack.TrackEnd < m_currentViewRange.From || m_moveTrack.TrackStart > m_currentViewRange.To)
            {
                dc.Pop();
                dc.Pop();
                return;
            }

            float[] aValues = m_moveTrack.LeftChannelAmplitudes.ToArray();
            if (aValues.Length != 0)
            {
                double fPos = Math.Max(m_moveTrack.TrackStart, m_currentViewRange.From);
                while (fPos < Math.Min(m_currentViewRange.To, m_moveTrack.TrackEnd))
                {
                    // determine Volume Factor for this track
                    double fVolumeFact = getVolumeFactorForTrack(m_moveTrack, fPos);

                    // determine Value
                    double fCurrentPixelPosition = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                    int nCurrentValueIndex = -1;
                    double fRelPos = fPos - m_moveTrack.TrackStart;
                    if (fRelPos > 0)
                    {
                        nCurrentValueIndex = (int)((fRelPos + m_moveTrack.SourceStartTime / m_moveTrack.SpeedFactor) / TrackConstants.TrackValueInterval);
                    }
                    if (nCurrentValueIndex >= 0 && nCurrentValueIndex < aValues.Length)
                    {
                        double fValue = getVolumeFactorForPosition(aValues, nCurrentValueIndex, nValueIncrement);
                        fValue *= fVolumeFact;
                        dc.DrawRectangle(m_moveTrackBrush, null, new Rect(new Point(fCurrentPixelPosition, -fValue), new Point(fCurrentPixelPosition + fPixelIncrement, fValue)));
                    }

                    fPos += fIncrement;
                }
            }

            dc.Pop();



            // trackHeightRange gives the row span only while the mouse time lies inside the
            // preview's span; otherwise the border is drawn with zero height.
            Range heightRange = trackHeightRange(m_moveTrack, rowIndex);
            double fHeight = heightRange.To - heightRange.From;
            double fRectStart = getPixelPositionFromVirtual(m_moveTrack.TrackStart - m_currentViewRange.From);

            Pen borderPen = new Pen(m_moveTrackBrush, 2);
            borderPen.DashStyle = DashStyles.Dash;

            dc.DrawRectangle(null, borderPen,
                new Rect(fRectStart,
                -fHeight / 2,
                getPixelPositionFromVirtual(m_moveTrack.TrackEnd - m_moveTrack.TrackStart),
                fHeight));

            dc.Pop();
        }

        /// <summary>
        /// Draws the selected tracks again in the selection colour over their normal waveform in
        /// their own rows; multi-row mode only.
        /// </summary>
        private void drawSelectedTrack(DrawingContext dc)
        {
            if (TracksInSelection.Count <= 0 || OnlySingleRow)
            {
                return;
            }
            // update y-zoom factor
            double fValueDiff = trackActualHeight();
            m_fZoomFactorY = fValueDiff / 2.0;


            double fIncrement = getIncrement();
            double fPixelIncrement = getPixelPositionFromVirtual(fIncrement);
            int nValueIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nValueIncrement < 1)
            {
                nValueIncrement = 1;
            }

            foreach (Track currentSelectedTrack in TracksInSelection)
            {
                int rowIndex = m_trackManager.GetRowOf(currentSelectedTrack);
                if (rowIndex < 0)
                {
                    continue;
                }

                if (currentSelectedTrack.TrackType != TrackType.TT_Frag)
                {
                    continue;
                }

                // is this track visible
                if (currentSelectedTrack.TrackEnd < m_currentViewRange.From || currentSelectedTrack.TrackStart > m_currentViewRange.To)
                {
                    continue;
                }

                // Same row origin and vertical scale as in drawTracks, so the overlay lines up
                // with the waveform beneath it.
                dc.PushTransform(new TranslateTransform(
                    0,
                    TrackConstants.HeaderPanelHeight + fValueDiff / 2 + (fValueDiff + TrackConstants.TrackRowHeightDistance) * rowIndex));
                dc.PushTransform(new ScaleTransform(1, m_fZoomFactorY, 0, 0));

                float[] aValues = currentSelectedTrack.LeftChannelAmplitudes.ToArray();
                if (aValues.Length != 0)
                {
                    double fPos = Math.Max(currentSelectedTrack.TrackStart, m_currentViewRange.From);
                    while (fPos < Math.Min(m_currentViewRange.To, currentSelectedTrack.TrackEnd))
                    {
                        // determine Volume Factor for this track
                        double fVolumeFact = getVolumeFactorForTrack(currentSelectedTrack, fPos);

                        // determine Value
                        double fCurrentPixelPosition = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                        int nCurrentValueIndex = -1;
                        double fRelPos = fPos - currentSelectedTrack.TrackStart;
                        if (fRelPos > 0)
                        {
                            nCurrentValueIndex = (int)((fRelPos + currentSelectedTrack.SourceStartTime / currentSelectedTrack.SpeedFactor) / TrackConstants.TrackValueInterval);
                        }
                        if (nCurrentValueIndex >= 0 && nCurrentValueIndex < aValues.Length)
                        {
                            double fValue = getVolumeFactorForPosition(aValues, nCurrentValueIndex, nValueIncrement);
                            fValue *= fVolumeFact;
                            dc.DrawRectangle(m_selectedTrackBrush, null, new Rect(new Point(fCurrentPixelPosition, -fValue), new Point(fCurrentPixelPosition + fPixelIncrement, fValue)));
                        }

                        fPos += fIncrement;
                    }
                }

                dc.Pop();

                dc.Pop();
            }
        }
        /// <summary>
        /// Draws the grabber centred on the hover track, both in its row and along its span, at the
        /// positions mouseOverTrackMoveGrabber tests. It uses the icon resource when present and an
        /// orange rectangle otherwise.
        /// </summary>
        private void drawTrackMoveGrabber(DrawingContext dc)
        {
            // draw move-grabber above and in the center of the hover track
            if (m_hoverTrack == null)
            {
                return;
            }

            // is this track visible
            if (m_hoverTrack.TrackEnd < m_currentViewRange.From || m_hoverTrack.TrackStart > m_currentViewRange.To)
            {
                return;
            }

            int rowIndex = m_trackManager.GetRowOf(m_hoverTrack);
            if (rowIndex < 0)
            {
                return;
            }
            if (m_hoverTrack.TrackType != TrackType.TT_Frag)
            {
                return;
            }

            // update y-zoom factor
            double trackheight = trackActualHeight();

            double trackDuration = m_hoverTrack.TrackEnd - m_hoverTrack.TrackStart;
            double grabberPixelDuration = Math.Min(m_trackMoveGrabberDiameter, getPixelPositionFromVirtual(trackDuration));
            // Top edge: row centre minus half the grabber height.
            double vertPosition = TrackConstants.HeaderPanelHeight + trackheight / 2 + (trackheight + TrackConstants.TrackRowHeightDistance) * rowIndex - m_trackMoveGrabberDiameter / 2;
            double horizPosition = getPixelPositionFromVirtual(m_hoverTrack.TrackStart - m_currentViewRange.From + trackDuration / 2) - (grabberPixelDuration / 2);
            if (m_trackMoveGrabberIcon != null)
            {
                dc.DrawImage(m_trackMoveGrabberIcon, new Rect(horizPosition, vertPosition, grabberPixelDuration, m_trackMoveGrabberDiameter));
            }
            else
            {
                Pen trackIndicatorPen = new Pen(m_moveTrackBrush, 1);
                dc.DrawRectangle(m_moveTrackBrush, trackIndicatorPen, new Rect(horizPosition, vertPosition, grabberPixelDuration, m_trackMoveGrabberDiameter));
            }
        }

        /// <summary>
        /// Largest amplitude in the window nIndex ± nRange/2, limited to the array bounds, so peaks
        /// between pixels are not lost. For nRange 5 and nIndex 1 the window is 0..3; for nRange 1
        /// it is the single value.
        /// </summary>
        private float getVolumeFactorForPosition(float[] aValues, int nIndex, int nRange)
        {
            int nHalfRange = nRange / 2;

            // calc samples array index start, end
            int nIndexStart = Math.Max(0, nIndex - nHalfRange);
            int nIndexEnd = Math.Min(aValues.Length - 1, nIndex + nHalfRange);

            // find max volume in range
            float fMaxVol = 0;
            for (int i = nIndexStart; i <= nIndexEnd; i++)
            {
                fMaxVol = Math.Max(fMaxVol, aValues[i]);
            }

            return fMaxVol;
        }

        /// <summary>
        /// Volume factor for a timeline position: the linear value of the first fade modifier that
        /// covers the position, or 1 when none does. Only modifiers of exactly type
        /// TrackModifierFade count.
        /// </summary>
        private double getVolumeFactorForTrack(Track track, double fPos)
        {
            // default volume factor
            double fVolumeFactor = 1;

            // search modifiers for value > 1
            IList<ITrackModifier> trackModifiers = track.TrackModifier;
            foreach (ITrackModifier modi in trackModifiers)
            {
                // Modifier times are in source time; subtracting SourceStartTime and adding
                // TrackStart moves them onto the timeline.
                double fModiStart = modi.Timestamp - track.SourceStartTime + track.TrackStart;
                double fModiEnd = fModiStart + modi.Duration;

                // is position part of modifier
                if (fModiStart <= fPos && fPos <= fModiEnd)
                {
                    double fModiPos = fPos - fModiStart;
                    if (modi.GetType().Equals(typeof(TrackModifierFade)))
                    {
                        double fStartVal = ((TrackModifierFade)modi).StartValue;
                        double fEndVal = ((TrackModifierFade)modi).EndValue;
                        // Linear interpolation: a fade from 0 to 1 over 4 s starting at 10 s gives
                        // 0.25 at 11 s.
                        double fModiVal = fModiPos / modi.Duration * (fEndVal - fStartVal) + fStartVal;
                        return fModiVal;
                    }
                }
            }

            return fVolumeFactor;
        }



        /// <summary>
        /// The play marker once playback has moved it above zero, otherwise the selection start.
        /// </summary>
        internal double getPlayMarkerPositionOrSelectionStart()
        {
            double fPos = this.m_fPlayerMarker;
            if (fPos <= 0)
            {
                fPos = this.SelectionRange.From;
            }
            return fPos;
        }

        /// <summary>
        /// Runs from the play position to the selection end; a point selection collapses to the
        /// play position.
        /// </summary>
        internal Range getSelectedRangeWithPlayMarker()
        {
            Range range = new Range(getPlayMarkerPositionOrSelectionStart(), this.SelectionRange.To);
            if (this.SelectionRange.IsPoint)
            {
                range.To = range.From;
            }
            return range;
        }

        /// <summary>
        /// Adds a cut marker at the play position or selection start when that time lies strictly
        /// inside a track. A time of 0 or less, or one exactly on a track boundary, adds nothing,
        /// and a value already in the list is not added twice. No undo point is created.
        /// </summary>
        public void SetCutMarker()
        {
            double fExportFrom = getPlayMarkerPositionOrSelectionStart();
            if (fExportFrom <= 0)
            {
                return;
            }

            List<Track> tracks = m_trackManager.CreateTrackList(false);
            for (int i = 0; i < tracks.Count; i++)
            {
                Track track = tracks[i];
                // A track that finishes before the position is passed over.
                if (track.TrackEnd < fExportFrom)
                {
                    continue;
                }
                else if (track.TrackStart < fExportFrom && track.TrackEnd > fExportFrom)
                {
                    if (this.CutMarkers.Contains(fExportFrom))
                        continue; // marker already in list
                    this.CutMarkers.Add(fExportFrom);
                }
            }
            tracks = null;
            InvalidateVisual();
        }

        /// <summary>
        /// Replaces all cut markers. It steps one pixel's time through each TT_Frag track that
        /// touches the view, and a marker is placed when the level is at most volumeLevel percent
        /// and at least minDuration seconds have passed since the last one. A negative volumeLevel
        /// places markers every minDuration seconds. A minDuration of 0 or less changes nothing.
        /// </summary>
        public void AutoCutMarker(double volumeLevel, double minDuration)
        {
            if (minDuration <= 0)
            {
                return;
            }
            // The list is cleared before the scan, so the old markers are gone even if no new ones
            // are found.
            this.CutMarkers.Clear();

            // Shared by all tracks, so the spacing rule also spans track boundaries.
            double lastSilence = 0;
            List<double> newCutMarkers = new List<double>();

            double fIncrement = getIncrement();
            // Sampling follows the current zoom: zoomed out, each step takes the peak of several
            // amplitude values, so short quiet gaps can be missed.
            int nValueIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nValueIncrement < 1)
            {
                nValueIncrement = 1;
            }

            List<Track> tracks = m_trackManager.CreateTrackList(false);

            foreach (var track in tracks)
            {
                // is this track visible
                if (track.TrackType != TrackType.TT_Frag || track.TrackEnd < m_currentViewRange.From || track.TrackStart > m_currentViewRange.To)
                {
                    // Tracks that are not waveform fragments, or that lie outside the visible
                    // span, are skipped; a visible track is then scanned over its full length.
                    continue;
                }

                float[] aValues = track.LeftChannelAmplitudes.ToArray();
                if (aValues.Length != 0)
                {
                    // The scan covers the whole track, not only the part that is visible on
                    // screen.
                    double position = Math.Max(track.TrackStart, 0);
                    double maxPosition = track.TrackEnd;

                    while (position < maxPosition)
                    {
                        // determine Volume Factor for this track
                        double fVolumeFact = getVolumeFactorForTrack(track, position);

                        // determine Value
                        double fCurrentPixelPosition = getPixelPositionFromVirtual(position - m_currentViewRange.From);
                        int nCurrentValueIndex = -1;
                        double curPosition = position - track.TrackStart;
                        if (curPosition > 0)
                        {
                            // Index into the amplitude array, as in drawTracks; the first step, at
                            // the track start, has no value.
                            nCurrentValueIndex = (int)((curPosition + track.SourceStartTime / track.SpeedFactor) / TrackConstants.TrackValueInterval);
                        }
                        if (nCurrentValueIndex >= 0 && nCurrentValueIndex < aValues.Length)
                        {


                            double fValue = getVolumeFactorForPosition(aValues, nCurrentValueIndex, nValueIncrement);
                            fValue *= fVolumeFact;

                            // volumeLevel is a percentage, compared against volumeLevel / 100
                            // after the fade factor has been applied.
                            if (volumeLevel >= 0)
                            {
                                // We did get a volume level to compare to 
                                if (fValue <= (volumeLevel / 100) && (position - lastSilence) >= minDuration)
                                {
                                    // Positions are timeline times, like every other marker.
                                    // With minDuration 5 and silence first found at 6 s, markers
                                    // land at 6 s and then only at quiet points 11 s or later.
                                    lastSilence = position;
                                    newCutMarkers.Add(position);
                                }
                            }
                            else
                            {
                                // Without a level, markers fall at regular spacing: with
                                // minDuration 30 at 1 pixel per second they land at 30, 60, 90 and
                                // so on.
                                if ((position - lastSilence) >= minDuration)
                                {
                                    lastSilence = position;
                                    newCutMarkers.Add(position);
                                }
                            }
                        }

                        position += fIncrement;
                    }
                }
            }
            // Equal positions found more than once are added only once.
            foreach (var position in newCutMarkers)
            {
                if (!this.CutMarkers.Contains(position))
                {
                    this.CutMarkers.Add(position);
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// A full-height line at the play position; nothing is drawn when the position is 0 or
        /// less.
        /// </summary>
        private void drawPlayerMarker(DrawingContext dc)
        {
            if (m_fPlayerMarker <= 0)
            {
                return;
            }
            double fPosX = getPixelPositionFromVirtual(m_fPlayerMarker - m_currentViewRange.From);
            dc.DrawLine(new Pen(m_playSelectionBrush, 1), new Point(fPosX, 0), new Point(fPosX, this.ActualHeight));
        }

        /// <summary>
        /// Draws each marker as a thick line below the header, with a scissor grabber just above
        /// the header edge. The selected marker is highlighted and drawn at its drag position;
        /// while no marker is dragged, a trash icon appears beside a marker the mouse is near.
        /// </summary>
        protected virtual void drawCutMarkers(DrawingContext dc)
        {
            if (CutMarkers.Count == 0)
            {
                return;
            }
            bool bIsSelectionLineDrawn = false;
            foreach (double fPos in CutMarkers)
            {
                double fPosX = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                // The highlight is drawn only once, even if the value appears twice in the list.
                if (!bIsSelectionLineDrawn && m_fSelectedCutMarker == fPos)
                {
                    bIsSelectionLineDrawn = true;
                    if (m_fMoveCutMarker >= 0)
                    {
                        fPosX = getPixelPositionFromVirtual(m_fMoveCutMarker - m_currentViewRange.From);
                    }
                    dc.DrawLine(new Pen(m_cutSelectionHoverBrush, 3), new Point(fPosX, TrackConstants.HeaderPanelHeight), new Point(fPosX, this.ActualHeight));
                }
                else
                {
                    dc.DrawLine(new Pen(m_cutSelectionBrush, 3), new Point(fPosX, TrackConstants.HeaderPanelHeight), new Point(fPosX, this.ActualHeight));
                }

                // draw cut-selection icon
                ImageSource scissorIcon = Application.Current.Resources["MusicStudio.Style.CutRoom.CutMarker.CutGrabber"] as ImageSource;
                // The resource is looked up for every marker; without it only the line is drawn.
                if (scissorIcon != null)
                {
                    dc.DrawImage(scissorIcon, new Rect(new Point(fPosX - scissorIcon.Width / 2, TrackConstants.HeaderPanelHeight - scissorIcon.Height -2), new Point(fPosX + scissorIcon.Width / 2, TrackConstants.HeaderPanelHeight - 2)));
                }

                // draw delete cut marker
                if (m_fMoveCutMarker < 0)
                {
                    // No trash icon appears during a marker drag.
                    if (canDeleteCutMarkerVisible(fPos) || mouseOverMoveCutMarker(fPos))

                    {
                        ImageSource trashIcon = Application.Current.Resources["MusicStudio.Style.CutRoom.CutMarker.Delete"] as ImageSource;
                        if (trashIcon != null)
                        {

                            // The icon sits CutDeleteDistanceToCutMarker right of the line and
                            // CutDeleteDistanceToHeaderPanel below the header; the hit tests in
                            // checkIsDeleteCutMarkerVisible assume this position.
                            dc.DrawImage(trashIcon, new Rect(new Point(fPosX + TrackConstants.CutDeleteDistanceToCutMarker, TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel), new Point(fPosX + TrackConstants.CutDeleteDistanceToCutMarker + trashIcon.Width, TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel + trashIcon.Height)));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// A point is drawn as a full-height line; a range as a tinted rectangle spanning the
        /// selected rows, or the whole area below the header when no row is selected.
        /// </summary>
        private void drawSelectionRange(DrawingContext dc)
        {
            double fSelectionStartX = getPixelPositionFromVirtual(m_selectionRange.From - m_currentViewRange.From);
            if (m_selectionRange.IsPoint)
            {
                dc.DrawLine(new Pen(m_selectionLineBrush, 1), new Point(fSelectionStartX, 0), new Point(fSelectionStartX, this.ActualHeight));
            }
            else
            {
                double fSelectionEndX = getPixelPositionFromVirtual(m_selectionRange.To - m_currentViewRange.From);
                if (fSelectionStartX > fSelectionEndX)
                {
                    double fDummy = fSelectionStartX;
                    fSelectionStartX = fSelectionEndX;
                    fSelectionEndX = fDummy;
                }
                // Sorts SelectedRows in place as a side effect.
                Range selectedRowHeight = getSelectedRowHeight(SelectedRows);
                dc.DrawRectangle(m_areaSelectionBrush, m_backgroundGridPen, new Rect(fSelectionStartX, selectedRowHeight.From, fSelectionEndX - fSelectionStartX, selectedRowHeight.To - selectedRowHeight.From));
            }
        }

        /// <summary>
        /// A full-height line under the mouse X: the time is computed and turned back into pixels,
        /// and it is drawn only while the mouse is inside the control.
        /// </summary>
        private void drawSelectionCursor(DrawingContext dc)
        {
            double fTimestamp = getTimestampUnderMouseCursor() - m_currentViewRange.From;
            double fPosX = getPixelPositionFromVirtual(fTimestamp);
            dc.DrawLine(new Pen(m_selectionLineBrush, 1), new Point(fPosX, 0), new Point(fPosX, this.ActualHeight));
        }

        /// <summary>
        /// A light fill and a one-pixel frame for the area below the header.
        /// </summary>
        private void drawBackground(DrawingContext dc)
        {
            //draw border around the control
            dc.DrawRectangle(m_backgroundColorBrush, null, new Rect(0, TrackConstants.HeaderPanelHeight, this.ActualWidth, this.ActualHeight - TrackConstants.HeaderPanelHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(0, TrackConstants.HeaderPanelHeight), new Point(this.ActualWidth, TrackConstants.HeaderPanelHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(this.ActualWidth, TrackConstants.HeaderPanelHeight), new Point(this.ActualWidth, this.ActualHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(this.ActualWidth, this.ActualHeight), new Point(0, this.ActualHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(0, this.ActualHeight), new Point(0, TrackConstants.HeaderPanelHeight));
        }



        /// <summary>
        /// Bounds are strict, so a zoom exactly on a boundary, such as 80, matches no band and gets
        /// the last, coarsest one.
        /// </summary>
        private GridGeneratorType getGridGenerator()
        {
            for (int i = 0; i < m_gridGeneratorTypes.Count; i++)
            {
                if (m_gridGeneratorTypes[i].FromFactor < m_fZoomFactorX && m_fZoomFactorX < m_gridGeneratorTypes[i].ToFactor)
                {
                    return m_gridGeneratorTypes[i];
                }
            }

            return m_gridGeneratorTypes[m_gridGeneratorTypes.Count - 1];
        }

        /// <summary>
        /// Height of one row in pixels: the height below the header, and with several rows, minus
        /// two gaps, divided by the row count. With a 400-pixel height, a 40-pixel header, a
        /// 10-pixel gap and three rows, each row is (400 - 40 - 20) / 3 ≈ 113.3.
        /// </summary>
        private double trackActualHeight()
        {
            double fValueDiff = this.ActualHeight;
            fValueDiff -= TrackConstants.HeaderPanelHeight;
            if (m_trackManager.GetRowCount() > 1)
            {
                fValueDiff -= 2 * TrackConstants.TrackRowHeightDistance;
                fValueDiff /= m_trackManager.GetRowCount();
                // If the division yields infinity, the whole control height is used instead.
                if (double.IsInfinity(fValueDiff))
                {
                    fValueDiff = this.ActualHeight;
                }
            }
            return fValueDiff;
        }

        /// <summary>
        /// For each row it draws a dark band, the centre line and the vertical grid lines plus the
        /// labelled time knots of the current zoom band; the labels are drawn only once, in the
        /// header, during the first row.
        /// </summary>
        private void drawGrid(DrawingContext dc)
        {
            GridGeneratorType gridGenerator = getGridGenerator();

            double fValueDiff = trackActualHeight();
            double fMidLineHeight = TrackConstants.HeaderPanelHeight + fValueDiff / 2;
            double fTop = TrackConstants.HeaderPanelHeight;
            double fBottom = TrackConstants.HeaderPanelHeight + fValueDiff;

            int nRowCount = m_trackManager.GetRowCount();
            for (int nRow = 0; nRow < nRowCount; nRow++)
            {


                // The band colour is created anew for each row and is not frozen.
                SolidColorBrush TrackColorBrush = new SolidColorBrush(Color.FromArgb(90, 0, 0, 0));
                dc.DrawRectangle(TrackColorBrush, null, new Rect(new Point(0, fTop), new Point(this.ActualWidth, fBottom)));


                // the center for each track
                dc.DrawLine(m_thickLinePen, new Point(0, fMidLineHeight), new Point(this.ActualWidth, fMidLineHeight));




                // gridlines
                for (double line = gridGenerator.GridLineSpacing * Math.Truncate(m_currentViewRange.From / gridGenerator.GridLineSpacing); line < m_currentViewRange.To + gridGenerator.GridLineSpacing; line += gridGenerator.GridLineSpacing)
                {
                    // The first line is the last multiple of the spacing at or before the view
                    // start, and one more line is drawn after the view end: with a spacing of 10
                    // and the view at 23..57, lines fall at 20, 30 ... 60.
                    double pixelPosition = getPixelPositionFromVirtual(line - m_currentViewRange.From);
                    dc.DrawLine(m_backgroundGridPen, new Point(pixelPosition, fTop), new Point(pixelPosition, fBottom));
                }

                // time knots
                for (double timestamp = gridGenerator.TextSpacing * Math.Truncate(m_currentViewRange.From / gridGenerator.TextSpacing); timestamp < m_currentViewRange.To + gridGenerator.TextSpacing; timestamp += gridGenerator.TextSpacing)
                {
                    // The knots repeat the grid lines at label spacing and carry the time labels.
                    double pixelPosition = getPixelPositionFromVirtual(timestamp - m_currentViewRange.From);
                    dc.DrawLine(m_backgroundGridPen, new Point(pixelPosition, fTop), new Point(pixelPosition, fBottom));

                    // Labels go in the header, centred on the knot, during the first row only.
                    if (nRow == 0)
                    {
                        FormattedText formattedText = new FormattedText(
                            gridGenerator.TextForTimestamp(timestamp),
                            CultureInfo.GetCultureInfo("en-us"),
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(
                                new FontFamily("Segoe UI"),
                                FontStyles.Normal,
                                FontWeights.Thin,
                                FontStretch.FromOpenTypeStretch(5),
                                new FontFamily("Verdana")),
                            16.0,
                            m_thickLinePenBrush,
                            VisualTreeHelper.GetDpi(this).PixelsPerDip);

                        // In a CutRoomProject the labels sit at one third of the header height,
                        // otherwise at half.
                        if (AppInfo.GetProjectAs<CutRoomProject>() != null)
                        {
                            // cutroom
                            dc.DrawText(formattedText, new Point(pixelPosition - formattedText.Width / 2, TrackConstants.HeaderPanelHeight / 3 - (formattedText.Height / 2)));
                        }
                        else
                        {
                            dc.DrawText(formattedText, new Point(pixelPosition - formattedText.Width / 2, TrackConstants.HeaderPanelHeight / 2 - (formattedText.Height / 2)));
                        }
                    }
                }
                // Moves on by one row height and one gap, matching the layout of
                // getTracksEditorRowIndex.
                fTop += fValueDiff + TrackConstants.TrackRowHeightDistance;
                fBottom += fValueDiff + TrackConstants.TrackRowHeightDistance;
                fMidLineHeight += fValueDiff + TrackConstants.TrackRowHeightDistance;
            }

        }

        #region firing events
        /// <summary>
        /// Does nothing when there are no subscribers; otherwise the cached event args for the name
        /// are reused.
        /// </summary>
        private void firePropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                if (_propertyChangedArgsCache != null)
                {
                    if (!_propertyChangedArgsCache.ContainsKey(name))
                    {
                        _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                    }

                    handler(this, _propertyChangedArgsCache[name]);
                }
            }
        }
        #endregion
        #region Mousemarker routines and properties
        /// <summary>
        /// Setting it refreshes the tool control's own controls and redraws the marker; 0 or less
        /// hides it.
        /// </summary>
        public double PlayerMarker
        {

            get
            {
                return m_fPlayerMarker;
            }
            set
            {
                m_fPlayerMarker = value;
                if (m_trackToolControl != null)
                {
                    m_trackToolControl.UpdateControls();
                }
                InvalidateVisual();
            }
        }

        /// <summary>
        /// True only for a real range (To &gt; From) once playback has reached or passed its end; a
        /// point selection never counts as reached.
        /// </summary>
        public bool PlayerMarkerReachedSelectionEnd()
        {
            double fSelectionEnd = m_selectionRange.To;
            bool bReachedSelectionEnd = (fSelectionEnd - m_selectionRange.From > 0.0) && (m_fPlayerMarker >= fSelectionEnd);
            return bReachedSelectionEnd;
        }

        #endregion
        /// <summary>
        /// Collapses the selection to the end of the last track, or to 0 when there are no tracks.
        /// </summary>
        internal void SetCursorToEnd()
        {
            double fMaxWidth = getMaxVirtualWidth();
            m_selectionRange.From = fMaxWidth;
            m_selectionRange.To = fMaxWidth;
            InvalidateVisual();
        }

        /// <summary>
        /// Collapses the selection to the timeline start.
        /// </summary>
        internal void SetCursortToHome()
        {
            m_selectionRange.From = 0;
            m_selectionRange.To = 0;
            InvalidateVisual();
        }

        /// <summary>
        /// Changes the zoom by a factor of 1.1 and moves the view so the anchor time keeps its
        /// relative position on screen. Zoom changes are clipped, so at the limits only the shift
        /// happens.
        /// </summary>
        private void doZoom(bool bZoomIn, double fPosition)
        {

            // Keeps the range from before the zoom. Below, fNewFrom and fNewTo hold that earlier
            // range, while fOldFrom and fOldTo hold the resized one.
            Range oldRange = (Range)m_currentViewRange.Clone();
            if (bZoomIn)
            {
                m_fZoomFactorX *= 1.1;
            }
            else
            {
                m_fZoomFactorX /= 1.1;
            }
            clipZoomFactorX();
            updateViewRange(this.ActualWidth);

            double fOldPos = fPosition;
            double fOldFrom = m_currentViewRange.From;
            double fOldTo = m_currentViewRange.To;

            double fNewFrom = oldRange.From;
            double fNewTo = oldRange.To;
            // Shift = (anchor - start) * (1 - newWidth / oldWidth). For a view of 0..100 anchored
            // at 50, zooming in gives a width of about 90.9, a shift of about 4.55 and a view of
            // 4.55..95.45, with 50 still in the middle.
            double fOldCenter = fOldPos - fOldFrom - (fOldPos - fNewFrom) * (fOldTo - fOldFrom) / (fNewTo - fNewFrom);
            m_currentViewRange.To += fOldCenter;
            m_currentViewRange.From += fOldCenter;
            // A view that would start before 0 is moved to start at 0, keeping its width.
            if (m_currentViewRange.From < 0)
            {
                double diff = m_currentViewRange.To - m_currentViewRange.From;
                m_currentViewRange.To = diff;
                m_currentViewRange.From = 0;
            }
            m_refreshTrackToolControl = true;  // may have moved more than one pixel and therefore need an refresh
            updateScrollbar();
            InvalidateVisual();
        }

        /// <summary>
        /// Zooms around the centre of the visible span, as keyboard or button commands have no
        /// mouse position.
        /// </summary>
        internal void ZoomIn()
        {
            doZoom(true, m_currentViewRange.From + (m_currentViewRange.To - m_currentViewRange.From) / 2);
        }

        internal void ZoomOut()
        {
            doZoom(false, m_currentViewRange.From + (m_currentViewRange.To - m_currentViewRange.From) / 2);
        }

    }
}
