/*
 * Provides a track editor canvas on which only a start marker and an end marker can be dragged.
 * The area before the first marker and the area after the last are shaded. The base hooks for
 * deleting and ordinarily moving cut markers are overridden to refuse. When the mouse lands on a
 * marker, checkIsMouseOverCutMarker works out the range that marker may travel, and
 * moveSelectedCutMarker clamps every drag step to that range. drawCutMarkers paints the shaded
 * areas, using the live drag position for the marker being dragged.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Linq;
using System;

namespace MusicStudio.Classes.Editor
{
    class TrackStartEndEditorCanvas : TrackEditorCanvas
    {
        private Brush m_cutOutAreaBrush;
        /// <summary>
        /// Allowed drag range for the marker under the mouse. The start marker may move from 0 to
        /// the end marker, and the end marker from the start marker to the full virtual width. The
        /// range is reset to a fresh Range when the mouse is over no marker.
        /// </summary>
        private Range m_fRangeForSelectedCutMarker = new Range();

		public TrackStartEndEditorCanvas()
			: base()
        {
            m_cutOutAreaBrush = ((ImageBrush)Application.Current.Resources["MusicStudio.Style.CutStartEndEditor.CutOutArea"]);
            m_selectionRangeRestrictToPoint = true;
        }

        ~TrackStartEndEditorCanvas()
        {
            m_cutOutAreaBrush = null;
        }

        // don't allow editing of normal cut markers here
        override protected bool canDeleteCutMarkerVisible(double cutMarker)
        {
            return false;
        }

        override protected bool mouseOverMoveCutMarker(double cutMarker)
        {
            return false;
        }

        override protected double checkIsMouseOverCutMarker()
        {
            double mousePosistion = base.checkIsMouseOverCutMarker();

            if (mousePosistion >= 0)
            {
                // The range is recomputed only when the mouse is over a marker other than the one
                // already selected, so it stays fixed while that marker is being dragged.
                if (!Utils.IsDoubleEqual(mousePosistion, m_fSelectedCutMarker, double.Epsilon))
                {
                    // The smaller marker is treated as the start marker; any other marker is
                    // treated as the end marker.
                    if (Utils.IsDoubleEqual(mousePosistion, CutMarkers.Min(), double.Epsilon))
                    {
                        m_fRangeForSelectedCutMarker.From = 0;
                        m_fRangeForSelectedCutMarker.To = CutMarkers.Max();
                    }
                    else
                    {
                        m_fRangeForSelectedCutMarker.From = CutMarkers.Min();
                        m_fRangeForSelectedCutMarker.To = getMaxVirtualWidth();
                    }
                }
            }
            else
            {
                m_fRangeForSelectedCutMarker = new Range();
            }

            return mousePosistion;
        }

        override protected void moveSelectedCutMarker()
        {
            double timestamp = getTimestampUnderMouseCursor();
            // The mouse time is clamped into the range, the marker is moved by the change since
            // the last step, and the result is clamped again. Example: range 0..50, marker 40,
            // last position 40, mouse at 70 gives timestamp 50, adjust 10, marker 50.
            timestamp = Math.Min(Math.Max(m_fRangeForSelectedCutMarker.From, timestamp), m_fRangeForSelectedCutMarker.To);
            double adjust = timestamp - m_fSelectedCutMarkerDownPos;
            m_fMoveCutMarker = Math.Min(Math.Max(m_fRangeForSelectedCutMarker.From, m_fMoveCutMarker + adjust), m_fRangeForSelectedCutMarker.To);
            // Storing the clamped time makes the next step's adjustment relative to this one.
            m_fSelectedCutMarkerDownPos = timestamp;
        }

        protected override void drawCutMarkers(DrawingContext dc)
        {
            if (CutMarkers.Count == 0)
                return;

            base.drawCutMarkers(dc);

            if (m_cutOutAreaBrush == null)
                return;

            // The shaded rectangles start below the header panel and fill the rest of the height.
            // X and Width are set separately for each side.
            Rect cutOutAreaOuter = new Rect(0, Classes.TrackConstants.HeaderPanelHeight, 0, ActualHeight - Classes.TrackConstants.HeaderPanelHeight);

            // draw rect on the left
            double fCutMarker = CutMarkers.Min();
            double posTimePosition = 0;
            // A non-negative m_fMoveCutMarker means a drag is in progress, so the start shading
            // follows the dragged position rather than the stored marker.
            if (fCutMarker == m_fSelectedCutMarker && m_fMoveCutMarker >= 0)
            {
                posTimePosition = m_fMoveCutMarker - m_currentViewRange.From;
            }
            else
            {
                posTimePosition = fCutMarker - m_currentViewRange.From;
            }

            // Nothing is drawn on the left when the start marker lies at or before the start of
            // the visible range.
            if (posTimePosition > 0)
            {
                cutOutAreaOuter.Width = getPixelPositionFromVirtual(posTimePosition);
                dc.DrawRectangle(m_cutOutAreaBrush, null, cutOutAreaOuter);
            }

            // draw rect on the right
            if (this.CutMarkers.Count > 1)
            {
                fCutMarker = CutMarkers.Max();
                // The drag position is used on the right only when the end marker differs from the
                // start marker. Otherwise dragging a start marker that shares a time with the end
                // marker would move both shaded areas.
                if (fCutMarker == m_fSelectedCutMarker && m_fMoveCutMarker >= 0 && !Utils.IsDoubleEqual(fCutMarker, CutMarkers.Min(), double.Epsilon))
                {
                    posTimePosition = m_fMoveCutMarker - m_currentViewRange.From;
                }
                else
                {
                    posTimePosition = fCutMarker - m_currentViewRange.From;
                }

                cutOutAreaOuter.X = getPixelPositionFromVirtual(posTimePosition);
                // The right area runs from the end marker to the larger of the content width and
                // the visible end, so it also covers empty space past the track.
                posTimePosition = getPixelPositionFromVirtual(Math.Max(getMaxVirtualWidth(),m_currentViewRange.To) - m_currentViewRange.From) - cutOutAreaOuter.X;
                if (posTimePosition > 0)
                {
                    cutOutAreaOuter.Width = posTimePosition;
                    dc.DrawRectangle(m_cutOutAreaBrush, null, cutOutAreaOuter);
                }
            }
        }
    }
}
