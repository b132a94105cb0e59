/*
 * The track editor of the cut-start-and-end page: a canvas with exactly two cut markers, the
 * start (index 0) and the end (index 1) of the part that is kept.
 */
using System;
using System.Collections.Generic;
using MusicStudio.Classes.Editor;

namespace MusicStudio.Pages.Editor
{
    public class EditStartEndTracksEditor : EditTracksEditor
    {
        public EditStartEndTracksEditor()
            : base(new TrackStartEndEditorCanvas())
        {
        }

        public Range SelectedRange
        {
            get { return Control.SelectionRange; }
            set { Control.SelectionRange = value; }
        }

        /// <summary>
        /// Moves the start or the end marker to the play position (or the selection start), but
        /// not past the other marker, and records a cut undo point.
        /// </summary>
        public void MoveCutMarkerToCurrentPosition(int nIndex)
        {
            List<double> cutMarkers = Control.CutMarkers;
            if (cutMarkers.Count != 2)
                return;
            double fPosition = Control.getPlayMarkerPositionOrSelectionStart();
            cutMarkers[nIndex] = nIndex == 0 ? Math.Min(fPosition, cutMarkers[1]) : Math.Max(fPosition, cutMarkers[0]);
            TrackManager.CreateUndoPointCut();
            Control.InvalidateVisual();
        }

        /// <summary>
        /// Puts the markers at the start and the end of the timeline.
        /// </summary>
        public void ReInitStartEndCutMarkers()
        {
            Control.CutMarkers = new List<double> { 0, Control.GetMaxDuration() };
            Control.InvalidateVisual();
        }
    }
}
