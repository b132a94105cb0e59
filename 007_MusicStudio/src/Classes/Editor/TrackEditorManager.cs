/*
 * Keeps an audio timeline as a list of rows, each an ObservableCollection of Track clips, and
 * edits it: first-fit placement without overlap, moving, splitting at markers, cutting, copying,
 * pasting, deleting ranges, fades and speed changes. Most edits remove the affected clip, change
 * its source window or position, and put the resulting pieces back through InsertTrack or
 * AddTrack, then raise CollectionChanged so the view can redraw. Timeline positions (TrackStart,
 * Range) become source times by adding the offset from TrackStart, times the clip's speed, to
 * SourceStartTime; fade timestamps add the plain offset. Undo and redo keep deep copies of the
 * whole row layout and, separately, of the cut-marker list, pushed by CreateUndoPoint and
 * CreateUndoPointCut.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace MusicStudio.Classes.Editor
{
    /*
     * TrackManager features:
     * - Add track, search a free row
     * - position track, on overlapping move it to a different row
     * - adding new items to _rows collection
     */
    public class TrackEditorManager
    {
        /// <summary>
        /// Number of empty rows that the constructor, ClearRows and ClearUndoStack create;
        /// optimizeRows can remove rows, so GetRowCount may later be smaller.
        /// </summary>
        private int m_maxRowCount = 0;
        private UndoStack<ObservableCollection<ObservableCollection<Track>>> m_UndoStack;
        private UndoStack<List<double>> m_UndoStackCutMarks;
        /// <summary>
        /// The outer collection holds the rows from top to bottom, and each inner collection holds
        /// that row's clips in insertion order, not sorted by time. AddTrack,
        /// MoveTrackToStartPosition and the no-selection path of PasteTrack keep clips in a row
        /// from overlapping by CheckTrackOverlapes; InsertTrack adds without checking.
        /// </summary>
        private ObservableCollection<ObservableCollection<Track>> m_rowList = new ObservableCollection<ObservableCollection<Track>>();
        /// <summary>
        /// Cut-marker timestamps, kept apart from the clip layout with their own undo history.
        /// </summary>
        private List<double> m_pCutMarkers = new List<double>();
        public delegate void CollectionChangedHandler();
        /// <summary>
        /// Raised after most edits and after Undo/Redo. It is invoked without a null check, so a
        /// handler has to be attached before calling methods that raise it.
        /// </summary>
        public event CollectionChangedHandler CollectionChanged;

        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Creates maxRow empty rows and seeds both undo stacks with an empty base state, so undo
        /// can go back to an empty timeline.
        /// </summary>
        public TrackEditorManager(int maxRow)
        {
            m_maxRowCount = maxRow;
            m_UndoStack = new UndoStack<ObservableCollection<ObservableCollection<Track>>>();
            m_UndoStackCutMarks = new UndoStack<List<double>>();
            CopyPasteBuffer = null;
            for (int i = 0; i < m_maxRowCount; i++)
            {
                m_rowList.Add(new ObservableCollection<Track>());
            }
            ClearUndoStack();
            ClearUndoStackCut();
        }

        /// <summary>
        /// Rebuilds the layout as m_maxRowCount empty rows without touching undo history or cut
        /// markers and without raising CollectionChanged.
        /// </summary>
        public void ClearRows()
        {
            m_rowList.Clear();
            for (int i = 0; i < m_maxRowCount; i++)
            {
                m_rowList.Add(new ObservableCollection<Track>());
            }
        }

        /// <summary>
        /// Places the clip in the first row where it fits (see findRowIndex) and returns that row.
        /// Otherwise it shows the row-limit dialog and returns -1, leaving the layout unchanged.
        /// </summary>
        public int AddTrack(Track newTrack)
        {
            // A negative start is pulled to 0 before the fit check, so the row is checked for the
            // span the clip will really take.
            if (newTrack.TrackStart < 0)
            {
                newTrack.TrackStart = 0;
            }
            int rowIndex = findRowIndex(newTrack);
            if (rowIndex >= 0)
            {
                ObservableCollection<Track> trackList = m_rowList[rowIndex];
                trackList.Add(newTrack);
                CollectionChanged();
            }
            else
            {
                MaxRowCountReachedDialog(newTrack.TrackStart);
            }
            return rowIndex;
        }

        /// <summary>
        /// Puts the clip into a known row without an overlap check, so the caller must have made
        /// room. A negative row falls back to first-fit placement via AddTrack.
        /// </summary>
        public void InsertTrack(Track newTrack, int insertRow)
        {
            if (insertRow < 0)
            {
                AddTrack(newTrack);
                return;
            }
            ObservableCollection<Track> trackList = m_rowList[insertRow];
            if (newTrack.TrackStart < 0)
            {
                newTrack.TrackStart = 0;
            }
            trackList.Add(newTrack);
            CollectionChanged();
        }

        /// <summary>
        /// Removing the clip first lets findRowIndex consider its old row too, so the clip may end
        /// up in a higher row. With optimize set, rows from the landing row downward are compacted.
        /// </summary>
        public void UpdateTrack(Track track, bool optimize = false)
        {
            DeleteTrack(track);
            int rowIndex = AddTrack(track);
            if (optimize)
            {
                optimizeRows(rowIndex);
            }
        }

        /// <summary>
        /// Opens a gap of fSilenceDuration at fTimestamp inside selectedTrack, which is expected to
        /// sit in a row. The clip is removed first so the shift loop below does not move it.
        /// </summary>
        public void InsertSilence(Track selectedTrack, double fTimestamp, double fSilenceDuration)
        {
            if (selectedTrack != null)
            {
                int iRow = GetRowOf(selectedTrack);
                DeleteTrack(selectedTrack);
                // Clips starting at or after the clip's end move right by the silence. Example:
                // end 10 and silence 3; clips at 10 and 15 move to 13 and 18, a clip at 8 stays.

                // Shift all next tracks
                foreach (Track track in m_rowList[iRow])
                {
                    if (track.TrackStart >= selectedTrack.TrackEnd)
                    {
                        track.TrackStart += fSilenceDuration;
                    }
                }
                // The clip goes back into its row whether or not it is split.
                InsertTrack(selectedTrack, iRow);
                //splitting a track
                if ((selectedTrack.TrackStart < fTimestamp) && (fTimestamp < selectedTrack.TrackEnd))
                {
                    Track rearTrack = selectedTrack.CutAt(fTimestamp, fSilenceDuration);
                    if (rearTrack != null)
                    {
                        InsertTrack(rearTrack, iRow);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a speed change to selectedTrack and closes up its row behind it when the clip
        /// got shorter.
        /// </summary>
        public void HandleTrackSpeedChanged(Track selectedTrack, double fOldSpeedFactor)
        {
            if (selectedTrack != null)
            {
                selectedTrack.HandleSpeedChanged(fOldSpeedFactor);
                // New duration minus the duration at the old factor: a 10 s clip that now lasts 8
                // s gives -2. A positive difference, meaning the clip grew, returns with no clip
                // moved.
                double fSpeedDiff = selectedTrack.Duration - selectedTrack.getDurationForSpeedFactor(fOldSpeedFactor);
                if (fSpeedDiff > 0)
                {
                    return;
                }
                int iRow = GetRowOf(selectedTrack);
                double lastPosition = selectedTrack.TrackEnd;

                // Shift all next tracks
                foreach (Track track in m_rowList[iRow])
                {
                    // Clips starting at or after the clip's new end move by the non-positive
                    // difference, so they move earlier; with -2, a clip at 20 moves to 18. Only
                    // the clip's own row is touched.
                    if (track.TrackStart >= lastPosition)
                    {
                        track.TrackStart += fSpeedDiff;
                    }
                }
            }
        }

        /// <summary>
        /// Silences the span from fTimestamp to fStartNewTrack by deleting that range with the gap
        /// kept, so the material after it keeps its position.
        /// </summary>
        public void ReplaceWithSilence(Track selectedTrack, double fTimestamp, double fStartNewTrack)
        {
            if (selectedTrack != null)
            {
                DeleteSelection(selectedTrack, new Range(fTimestamp, fStartNewTrack));
            }
        }

        /// <summary>
        /// Splits every clip in every row at each cut marker that falls strictly inside it.
        /// </summary>
        public void TrackSplitter(List<double> cutMarkers)
        {
            for (int iRows = 0; iRows < m_rowList.Count; iRows++)
            {
                ObservableCollection<Track> tracksInRow = m_rowList[iRows];
                // A copy of the row is walked, so the pieces added below are not split again.
                foreach (Track track in tracksInRow.ToList())
                {
                    tracksInRow.Remove(track);
                    // The clip is removed and a clone is cut instead. After each CutAt, the front
                    // part left in clone is added to the row, and the returned rear piece becomes
                    // the clone for the next marker.
                    Track clone = (Track)track.Clone();

                    foreach (double markerTimeStamp in cutMarkers)
                    {
                        // Markers past the clip's end are skipped; a marker before the clip's
                        // start fails the inside test below.
                        if (clone.TrackEnd < markerTimeStamp) continue;
                        if (clone.TrackStart < markerTimeStamp && markerTimeStamp < clone.TrackEnd)
                        {
                            Track cut = clone.CutAt(markerTimeStamp, 0);

                            tracksInRow.Add(clone);
                            if (cut != null)
                            {
                                clone = cut;
                            }
                            else
                            {
                                clone = null;
                                break;
                            }
                        }
                    }
                    // Adds the last rear piece, or the uncut clone when no marker hit.
                    if (clone != null)
                    {
                        tracksInRow.Add(clone);
                    }
                }
                foreach (Track track in tracksInRow)
                {
                    track.TrackStart = 0;
                }
            }
        }

        /// <summary>
        /// Returns clones of the selected clips trimmed to selectedRange. The layout is unchanged
        /// and the clones are not placed in any row. A null list gives null.
        /// </summary>
        public List<Track> CopyTrack(List<Track> selectedTracks, Range selectedRange)
        {
            if (selectedTracks == null)
            {
                return null;
            }
            List<Track> list = new List<Track>();
            foreach (Track selectedTrack in selectedTracks)
            {
                Track copiedTrack = (Track)selectedTrack.Clone();
                double fDurationCorrector = 0;

                //in range start correct
                double fOffsetStart = selectedRange.From - selectedTrack.TrackStart;
                if (fOffsetStart > 0)
                {
                    copiedTrack.SourceStartTime = copiedTrack.SourceStartTime + fOffsetStart * copiedTrack.SpeedFactor;
                }
                else
                {
                    fDurationCorrector += (fOffsetStart * (-1));
                }
                // in range end correct
                double fNewSourceEndTime = copiedTrack.SourceEndTime;
                // The source end is only ever shortened. Example with range 10..14: a clip at 8
                // with source start 2 gets source 4..8, and a clip at 12 with source start 2 gets
                // corrector 2 and end 2+4-2 = 4.
                fNewSourceEndTime = copiedTrack.SourceStartTime + ((selectedRange.To - selectedRange.From) - fDurationCorrector) * copiedTrack.SpeedFactor;
                if (fNewSourceEndTime <= copiedTrack.SourceEndTime)
                {
                    copiedTrack.SourceEndTime = fNewSourceEndTime;
                }
                list.Add(copiedTrack);
            }
            return list;
        }

        /// <summary>
        /// Inserts insertTracks themselves, not copies, so the caller passes fresh clones, which
        /// CloneCopyPasteBuffer makes. Returns false on null tracks, no selected rows, a selected
        /// clip in no row, a timestamp outside the selected clip, or no free row.
        /// </summary>
        public bool PasteTrack(Track selectedTrack, double fInsertTimestamp, List<Track> insertTracks, List<int> selectedRows)
        {
            if (insertTracks == null)
            {
                return false;
            }
            if (selectedRows.Count == 0)
            {
                return false;
            }
            if (selectedTrack != null)
            {
                int rowIndex = GetRowOf(selectedTrack);
                if (rowIndex < 0)
                {
                    return false;
                }
                // The opening is the sum of the pasted durations plus two TrackDistance. Later
                // clips in the row move right by that amount so the pasted clips cannot collide
                // with them.
                double totalDuration = 0;
                foreach (Track track in insertTracks)
                {
                    totalDuration += track.Duration;
                }

                //splitting a track
                if ((selectedTrack.TrackStart <= fInsertTimestamp) && (fInsertTimestamp <= selectedTrack.TrackEnd))
                {
                    foreach (Track track in m_rowList[rowIndex])
                    {
                        if (track.TrackStart > fInsertTimestamp)
                        {
                            track.TrackStart += totalDuration + 2 * TrackConstants.TrackDistance;
                        }
                    }
                    Track rearTrack = selectedTrack.CutAt(fInsertTimestamp, totalDuration + 2 * TrackConstants.TrackDistance);
                    if (rearTrack != null)
                    {
                        InsertTrack(rearTrack, rowIndex);
                    }
                    double fStartTrack = selectedTrack.TrackEnd + TrackConstants.TrackDistance;
                    foreach (Track track in insertTracks)
                    {
                        track.TrackStart = fStartTrack;
                        InsertTrack(track, rowIndex);
                        fStartTrack = track.TrackEnd;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Without a selected clip, only the first selected row is used. Clips are laid out
                // from fInsertTimestamp with one TrackDistance between them.
                int rowIndex = selectedRows[0];
                ObservableCollection<Track> tracksInRow = GetRow(rowIndex);

                double fStartTrack = fInsertTimestamp;
                foreach (Track track in insertTracks)
                {
                    track.TrackStart = fStartTrack;
                    // Each clip is checked against the row including clips pasted earlier in this
                    // loop. One that does not fit goes to the first free row. Running out of rows
                    // returns false, and the clips pasted so far stay in place.
                    if (fitInRow(track, tracksInRow))
                    {
                        InsertTrack(track, rowIndex);
                    }
                    else
                    {
                        if (AddTrack(track) < 0)
                        {
                            return false;
                        }
                    }
                    fStartTrack += track.Duration + TrackConstants.TrackDistance;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the clip in its row when a clone at the new start overlaps nothing there but the
        /// clip itself. Otherwise the clone is placed first-fit and the original removed, so the
        /// caller's Track object is no longer in the layout. Returns false for an unchanged start
        /// or when no row has room, in which case the layout is unchanged.
        /// </summary>
        public bool MoveTrackToStartPosition(Track track, double fNewStartPosition)
        {
            fNewStartPosition = Math.Max(0, fNewStartPosition);
            if (Utils.IsDoubleEqual(track.TrackStart, fNewStartPosition, double.Epsilon))
            {
                return false;
            }

            Track copyOfTrack = (Track)track.Clone();
            copyOfTrack.TrackStart = fNewStartPosition;

            if (FitsInRow(track, copyOfTrack))
            {
                track.TrackStart = fNewStartPosition;
            }
            else
            {
                if (AddTrack(copyOfTrack) < 0)
                {
                    return false;
                }
                DeleteTrack(track);
            }
            return true;
        }

        /// <summary>
        /// Removes selectedRange from the selected clips, closes up the row and returns the cut
        /// pieces in start order. All work happens in the row of the first selected clip. A null
        /// list returns an empty list.
        /// </summary>
        public List<Track> CutTrack(List<Track> selectedTracks, Range selectedRange)
        {
            List<Track> resultList = new List<Track>();
            if (selectedTracks != null)
            {
                int rowIndex = GetRowOf(selectedTracks[0]);
                if (rowIndex < 0)
                {
                    return null;
                }
                foreach (Track selectedTrack in selectedTracks)
                {
                    DeleteTrack(selectedTrack);
                }
                // The clip with the latest end decides which later clips move; its end is read
                // before any trimming.
                Track lastTrack = findLastSelectedTrack(selectedTracks);
                // The row closes up by the range length minus one TrackDistance, so a small space
                // stays. Example: range 10..14 moves clips starting after the last clip's end left
                // by 4 minus TrackDistance.
                double fSelectedDuration = selectedRange.To - selectedRange.From + (-1 * TrackConstants.TrackDistance);
                foreach (Track track in m_rowList[rowIndex])
                {
                    if (track.TrackStart > lastTrack.TrackEnd)
                    {
                        track.TrackStart -= fSelectedDuration;
                    }
                }

                Track newTrack = null;
                // Sorting puts resultList in timeline order; the caller's list is reordered in
                // place.
                selectedTracks.Sort((track1, track2) => track1.TrackStart != track2.TrackStart ? (track1.TrackStart < track2.TrackStart ? -1 : 1) : 0);
                foreach (Track selectedTrack in selectedTracks)
                {
                    // The last clip can hold material after the range, so it may yield three
                    // pieces: the kept front, the cut piece and a right-hand remainder.
                    if (selectedTrack == lastTrack)
                    {
                        //copy right part of last selected track
                        Track rightTrack = (Track)selectedTrack.Clone();
                        newTrack = (Track)selectedTrack.Clone();

                        double fOffsetSelected = selectedRange.From - selectedTrack.TrackStart;
                        // When the range starts inside the clip, the front keeps its source up to
                        // the offset. The cut piece covers the range length from there, and the
                        // remainder starts one TrackDistance after the front. Example: range
                        // 10..14 on a clip at 8 with source start 0 gives front 0..2 and cut piece
                        // 2..6.
                        if (fOffsetSelected > 0)
                        {
                            selectedTrack.SourceEndTime = selectedTrack.SourceStartTime + fOffsetSelected * selectedTrack.SpeedFactor;
                            newTrack.SourceStartTime = selectedTrack.SourceEndTime;
                            newTrack.SourceEndTime = Math.Min(newTrack.SourceStartTime + (selectedRange.To - selectedRange.From) * newTrack.SpeedFactor, rightTrack.SourceEndTime);

                            rightTrack.TrackStart = selectedTrack.TrackEnd + TrackConstants.TrackDistance;
                            rightTrack.SourceStartTime = selectedTrack.SourceEndTime + fSelectedDuration * rightTrack.SpeedFactor;

                            if (selectedTrack.Duration > 0)
                            {
                                InsertTrack(selectedTrack, rowIndex);
                            }

                            if (rightTrack.Duration > 0)
                            {
                                InsertTrack(rightTrack, rowIndex);
                            }
                        }
                        else
                        {
                            // When the range starts at or before the clip, the cut piece runs from
                            // the clip's source start to the range end, and the remainder is
                            // placed one TrackDistance after the range start.
                            newTrack.SourceEndTime = Math.Min(newTrack.SourceStartTime + (selectedRange.To - newTrack.TrackStart) * newTrack.SpeedFactor, rightTrack.SourceEndTime);
                            rightTrack.TrackStart = selectedRange.From + TrackConstants.TrackDistance;
                            rightTrack.SourceStartTime = newTrack.SourceEndTime;
                            if (rightTrack.Duration > 0)
                            {
                                InsertTrack(rightTrack, rowIndex);
                            }
                        }
                    }
                    else
                    {
                        //copy cutted selected tracks
                        newTrack = (Track)selectedTrack.Clone();

                        double fOffsetSelected = selectedRange.From - selectedTrack.TrackStart;
                        if (fOffsetSelected > 0)
                        {
                            selectedTrack.SourceEndTime = selectedTrack.SourceStartTime + fOffsetSelected * selectedTrack.SpeedFactor;
                            newTrack.SourceStartTime = selectedTrack.SourceEndTime;
                            if (selectedTrack.Duration > 0)
                            {
                                InsertTrack(selectedTrack, rowIndex);
                            }
                        }
                    }
                    resultList.Add(newTrack);
                }
            }
            // Raised even when the list was null.
            CollectionChanged();
            return resultList;
        }

        /// <summary>
        /// Returns the clip with the largest TrackEnd. On a tie the earlier clip in the list wins,
        /// and an empty list gives null.
        /// </summary>
        private Track findLastSelectedTrack(List<Track> selectedTracks)
        {
            Track lastTrackInList = null;
            foreach (Track track in selectedTracks)
            {
                // first selected track
                if (lastTrackInList == null)
                {
                    lastTrackInList = track;
                }
                else
                {
                    if (lastTrackInList.TrackEnd < track.TrackEnd)
                    {
                        lastTrackInList = track;
                    }
                }
            }
            return lastTrackInList;
        }

        /// <summary>
        /// Keeps only selectedRange of selectedTrack: the clip is removed and a clone trimmed to
        /// the range is put at range From in the same row. With bChangeGivenTrack, the removed
        /// original is trimmed to end where the range starts, but it is not put back.
        /// </summary>
        public List<Track> CopySelectionDeleteRest(Track selectedTrack, Range selectedRange, bool bChangeGivenTrack = true)
        {
            List<Track> list = new List<Track>();
            Track copiedTrack = null;
            if (selectedTrack != null)
            {
                int rowIndex = GetRowOf(selectedTrack);
                DeleteTrack(selectedTrack);
                copiedTrack = (Track)selectedTrack.Clone();
                // Example: a clip at 8 with source start 0 and range 10..14 gives a clone with
                // source 2..6 starting at 10.
                copiedTrack.SourceStartTime = selectedTrack.SourceStartTime + (selectedRange.From - selectedTrack.TrackStart) * selectedTrack.SpeedFactor;
                copiedTrack.SourceEndTime = copiedTrack.SourceStartTime + (selectedRange.To - selectedRange.From) * copiedTrack.SpeedFactor;
                if (bChangeGivenTrack == true)
                {
                    selectedTrack.SourceEndTime = copiedTrack.SourceStartTime;
                }
                copiedTrack.TrackStart = selectedRange.From;
                // A range ending at or before its start leaves nothing. The empty list is returned
                // and the clip stays removed.
                if (copiedTrack.Duration <= 0)
                {
                    return list;
                }
                InsertTrack(copiedTrack, rowIndex);
            }
            // With a null selectedTrack, the list holds one null entry.
            list.Add(copiedTrack);
            CollectionChanged();
            return list;
        }

        public List<Track> CopyPasteBuffer { get; set; }

        /// <summary>
        /// Needs CopyPasteBuffer to be set. Each call makes new clones, so the buffer can be pasted
        /// again and again without sharing Track objects with the layout.
        /// </summary>
        public List<Track> CloneCopyPasteBuffer()
        {
            List<Track> resultList = new List<Track>();
            foreach (Track bufferedTrack in CopyPasteBuffer)
            {
                resultList.Add((Track)bufferedTrack.Clone());
            }
            return resultList;
        }

        /// <summary>
        /// Removes the clip from every row holding it and raises CollectionChanged. Returns true
        /// for any non-null clip, whether or not it was found.
        /// </summary>
        public bool DeleteTrack(Track track)
        {
            if (track == null)
            {
                return false;
            }
            for (int iRows = 0; iRows < m_rowList.Count; iRows++)
            {
                ObservableCollection<Track> tracksInRow = m_rowList[iRows];
                if (tracksInRow.Contains(track))
                {
                    tracksInRow.Remove(track);
                }
            }
            CollectionChanged();
            return true;
        }

        /// <summary>
        /// Single-clip form of DeleteSelection; does nothing when the clip is in no row.
        /// </summary>
        public void DeleteSelection(Track track, Range range, bool bKeepSilentGap = true)
        {
            List<Track> tracks = new List<Track>();
            tracks.Add(track);
            List<int> rows = new List<int>();
            int rowindex = GetRowOf(track);
            if (rowindex < 0)
            {
                return;
            }
            rows.Add(rowindex);
            DeleteSelection(tracks, range, rows, bKeepSilentGap);
        }

        /// <summary>
        /// Removes selectedRange from each selected clip in the given rows, keeping what lies
        /// before and after it. Other clips in the row are not moved; with bKeepSilentGap false,
        /// only the piece after the range is pulled back to the cut. The caller's list is sorted by
        /// start in place.
        /// </summary>
        public bool DeleteSelection(List<Track> selectedTracks, Range selectedRange, List<int> selectedRows, bool bKeepSilentGap = true)
        {
            if (selectedTracks == null)
            {
                return false;
            }
            if (selectedTracks.Count <= 0)
            {
                return false;
            }
            if (selectedRows.Count <= 0)
            {
                return false;
            }
            double fSelectedDuration = selectedRange.To - selectedRange.From;

            selectedTracks.Sort((track1, track2) => track1.TrackStart != track2.TrackStart ? (track1.TrackStart < track2.TrackStart ? -1 : 1) : 0);
            foreach (int rowIndex in selectedRows)
            {
                foreach (Track selectedTrack in selectedTracks)
                {
                    if (GetRowOf(selectedTrack) == rowIndex)
                    {
                        DeleteTrack(selectedTrack);

                        Track sourceTrack = selectedTrack;
                        Track track = (Track)sourceTrack.Clone();

                        // When the range starts inside the clip, the front keeps its source up to
                        // the offset, and a clone continues from the front's source end plus the
                        // range length. Example: clip at 0, source 0, range 4..6 gives front 0..4
                        // and rear source from 6, placed at the front's TrackEnd plus 2 with the
                        // gap, or at the front's TrackEnd without it.
                        double fOffsetSelected = selectedRange.From - sourceTrack.TrackStart;
                        if (fOffsetSelected > 0)
                        {
                            sourceTrack.SourceEndTime = sourceTrack.SourceStartTime + fOffsetSelected * sourceTrack.SpeedFactor;
                            if (bKeepSilentGap)
                            {
                                track.TrackStart = sourceTrack.TrackEnd + fSelectedDuration;
                            }
                            else
                            {
                                track.TrackStart = sourceTrack.TrackEnd;
                            }

                            track.SourceStartTime = sourceTrack.SourceEndTime + fSelectedDuration * track.SpeedFactor;

                            // Pieces without a positive Duration are not reinserted.
                            if (sourceTrack.Duration > 0)
                            {
                                InsertTrack(sourceTrack, rowIndex);
                            }
                            if (track.Duration > 0)
                            {
                                InsertTrack(track, rowIndex);
                            }
                        }
                        else
                        {
                            // When the range starts at or before the clip and ends inside it,
                            // sourceTrack is shortened to the removed head and not reinserted. The
                            // clone keeps the tail, starting at the head's end or at the range
                            // start. A range covering the whole clip removes it entirely.
                            if (selectedRange.To < sourceTrack.TrackEnd)
                            {
                                sourceTrack.SourceEndTime = sourceTrack.SourceStartTime + (selectedRange.To - sourceTrack.TrackStart) * sourceTrack.SpeedFactor;
                                track.TrackStart = bKeepSilentGap == true ? sourceTrack.TrackEnd : selectedRange.From;
                                track.SourceStartTime = sourceTrack.SourceEndTime;
                                if (track.Duration > 0)
                                {
                                    InsertTrack(track, rowIndex);
                                }
                            }
                        }
                    }
                }
            }
            CollectionChanged();
            return true;
        }

        /// <summary>
        /// With both volumes negative (the default), fades are derived from where the range meets
        /// the clip; otherwise one fade with the given volumes is added over the range. Fade
        /// timestamps are source times: the offset from TrackStart is added to SourceStartTime.
        /// </summary>
        public void FadeSelection(Track track, Range selectedRange, double startVolume = -1, double endVolume = -1)
        {
            if (track == null)
            {
                return;
            }
            // fade in
            if (startVolume < 0 && endVolume < 0)
            {
                // Fade-in applies when the range holds the clip's start and ends within the clip.
                // The start level is the share of the range already passed. Example: range 10..20
                // and clip at 12 give duration 8 and level 0.2 to 1.
                if (selectedRange.Contains(track.TrackStart) && selectedRange.To <= track.TrackEnd)
                {
                    TrackModifierFade fadeModifier = new TrackModifierFade();
                    fadeModifier.Timestamp = track.SourceStartTime;
                    fadeModifier.Duration = selectedRange.To - track.TrackStart;
                    fadeModifier.StartValue = 0 + (track.TrackStart - selectedRange.From) / (selectedRange.To - selectedRange.From) * (1 - 0);
                    fadeModifier.EndValue = 1;

                    track.TrackModifier.Add(fadeModifier);
                }

                // fade out
                if (selectedRange.Contains(track.TrackEnd) && track.TrackStart <= selectedRange.From)
                {
                    TrackModifierFade fadeModifier = new TrackModifierFade();
                    fadeModifier.Timestamp = track.SourceStartTime + (selectedRange.From - track.TrackStart);
                    fadeModifier.Duration = track.TrackEnd - selectedRange.From + 0.05;
                    fadeModifier.StartValue = 1;
                    fadeModifier.EndValue = fadeModifier.Duration / (selectedRange.To - selectedRange.From) * (-1) + 1;

                    track.TrackModifier.Add(fadeModifier);
                }
            }
            else
            {
                // If only one volume is negative, this branch still runs and uses that value as
                // given.
                TrackModifierFade fadeModifier = new TrackModifierFade();
                fadeModifier.Timestamp = track.SourceStartTime + (selectedRange.From - track.TrackStart);
                fadeModifier.Duration = selectedRange.To - selectedRange.From;
                fadeModifier.StartValue = startVolume;
                fadeModifier.EndValue = endVolume;

                track.TrackModifier.Add(fadeModifier);
            }
        }

        /// <summary>
        /// Compacts rows from startingRow downward by re-placing each clip of the next row
        /// first-fit through UpdateTrack, which moves it up where there is room. The first empty
        /// row met is removed and the pass stops there, so the row count drops.
        /// </summary>
        private void optimizeRows(int startingRow)
        {
            for (int trackRowIndex = startingRow; trackRowIndex < m_rowList.Count; trackRowIndex++)
            {
                ObservableCollection<Track> trackList = m_rowList[trackRowIndex];
                if (trackList.Count == 0)
                {
                    m_rowList.Remove(trackList);
                    return;
                }
                // shift all tracks in next lane
                if (trackRowIndex + 1 < m_rowList.Count)
                {
                    ObservableCollection<Track> nextTrackList = m_rowList[trackRowIndex + 1];
                    ObservableCollection<Track> tmpList = new ObservableCollection<Track>(nextTrackList);
                    nextTrackList.Clear();
                    foreach (Track track in tmpList)
                    {
                        UpdateTrack(track);
                    }
                }
            }
        }

        public int GetRowCount()
        {
            return m_rowList.Count;
        }

        /// <summary>
        /// No bounds check; index must be below GetRowCount.
        /// </summary>
        public ObservableCollection<Track> GetRow(int index)
        {
            return m_rowList[index];
        }

        public bool HasTracks()
        {
            for (int iRows = 0; iRows < m_rowList.Count; iRows++)
            {
                ObservableCollection<Track> tracksInRow = m_rowList[iRows];
                if (tracksInRow.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flattens the rows top to bottom, each in insertion order. With bCloneTracks, the list
        /// shares no Track objects with the layout.
        /// </summary>
        public List<Track> CreateTrackList(bool bCloneTracks = false)
        {
            List<Track> list = new List<Track>();
            for (int iRows = 0; iRows < m_rowList.Count; iRows++)
            {
                ObservableCollection<Track> tracksInRow = m_rowList[iRows];
                for (int iCols = 0; iCols < tracksInRow.Count; iCols++)
                {
                    if (bCloneTracks == true)
                    {
                        list.Add((Track)tracksInRow[iCols].Clone());
                    }
                    else
                    {
                        list.Add(tracksInRow[iCols]);
                    }
                }
            }
            return list;
        }

        public int TrackCount()
        {
            int count = 0;
            for (int iRows = 0; iRows < m_rowList.Count; iRows++)
            {
                count += m_rowList[iRows].Count;
            }
            return count;
        }

        /// <summary>
        /// Index of the first row containing the clip, or -1.
        /// </summary>
        public int GetRowOf(Track track)
        {
            for (int iRows = 0; iRows < m_rowList.Count; iRows++)
            {
                ObservableCollection<Track> tracksInRow = m_rowList[iRows];
                if (tracksInRow.Contains(track))
                {
                    return iRows;
                }
            }
            return -1;
        }

        /// <summary>
        /// Tests whether track fits into sourceTrack's row while ignoring sourceTrack itself, as
        /// needed for a move. Returns false if sourceTrack is in no row.
        /// </summary>
        public bool FitsInRow(Track sourceTrack, Track track)
        {
            int sourceRowIndex = GetRowOf(sourceTrack);
            if (sourceRowIndex < 0)
            {
                return false;
            }
            ObservableCollection<Track> tracksInRow = m_rowList[sourceRowIndex];
            for (int iCols = 0; iCols < tracksInRow.Count; iCols++)
            {
                Track nextTrack = tracksInRow[iCols];
                if (nextTrack != sourceTrack && CheckTrackOverlapes(nextTrack, track))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same test against a chosen row. A negative index gives false; an index past the last row
        /// is not checked.
        /// </summary>
        public bool FitsInSwitchRow(Track sourceTrack, Track moveTrack, int switchRowIndex)
        {
            if (switchRowIndex < 0)
            {
                return false;
            }

            ObservableCollection<Track> tracksInRow = m_rowList[switchRowIndex];
            for (int iCols = 0; iCols < tracksInRow.Count; iCols++)
            {
                Track nextTrack = tracksInRow[iCols];
                if (nextTrack != sourceTrack && CheckTrackOverlapes(nextTrack, moveTrack))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// First-fit search from the top: returns an empty row or one where the clip overlaps
        /// nothing, and -1 when every row is taken.
        /// </summary>
        private int findRowIndex(Track track)
        {
            for (int rowIndex = 0; rowIndex < m_rowList.Count; rowIndex++)
            {
                ObservableCollection<Track> tracksInRow = m_rowList[rowIndex];
                if (tracksInRow.Count == 0)
                {
                    return rowIndex;
                }
                else
                {
                    if (fitInRow(track, tracksInRow))
                    {
                        return rowIndex;
                    }
                }
            }
            return -1;
        }

        private bool fitInRow(Track track, ObservableCollection<Track> trackList)
        {
            for (int trackIndex = 0; trackIndex < trackList.Count; trackIndex++)
            {
                Track sourceTrack = trackList[trackIndex];
                if (CheckTrackOverlapes(sourceTrack, track))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clips count as half-open spans from TrackStart to TrackEnd, and they overlap when either
        /// one starts inside the other, so touching clips do not. Example: 0..5 and 5..8 do not
        /// overlap, while 0..5 and 4..8 do.
        /// </summary>
        public bool CheckTrackOverlapes(Track track1, Track track2)
        {
            double x1 = track1.TrackStart;
            double x2 = track1.TrackEnd;
            double y1 = track2.TrackStart;
            double y2 = track2.TrackEnd;

            if ((x1 <= y1) && (x2 > y1))
            {
                return true;
            }
            if ((y1 <= x1) && (y2 > x1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Seconds are rounded to two places, then hours, minutes and seconds are truncated: 3725.4
        /// gives 1 h 2 min 5 s, shown as 01:02:05 in place of %TIMESTAMP%.
        /// </summary>
        public void MaxRowCountReachedDialog(double timestamp)
        {
            double fdurationInSeconds = Math.Round(timestamp, 2);
            int hours = 0;
            int minutes = 0;
            int seconds = 0;

            seconds = (int)(fdurationInSeconds % 60);
            double durationMin = fdurationInSeconds / 60;
            minutes = (int)(durationMin % 60);
            hours = (int)(durationMin / 60);
            TimeSpan ts = new TimeSpan(hours, minutes, seconds);

            string caption = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.OverMaxRow.Caption", "Could not add file");
            string message = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.OverMaxRow.Message", "The maximum number of rows has been reached. Could not be added your file on %TIMESTAMP%");
            message = message.Replace("%TIMESTAMP%", string.Format("{0}", ts));
            MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, message, false);
        }

        /// <summary>
        /// Resets layout history. By default the base state is m_maxRowCount empty rows, so undo
        /// can reach an empty timeline; with bAddEmptyEntry false, the stack is left empty.
        /// </summary>
        internal void ClearUndoStack(bool bAddEmptyEntry = true)
        {
            m_UndoStack.Clear();
            if (bAddEmptyEntry == false)
                return; // do not add empty entry. Needed when loading projects
            ObservableCollection<ObservableCollection<Track>> l_rowList = new ObservableCollection<ObservableCollection<Track>>();
            for (int i = 0; i < m_maxRowCount; i++)
            {
                l_rowList.Add(new ObservableCollection<Track>());
            }
            m_UndoStack.PushState(l_rowList);
        }

        /// <summary>
        /// Deep copy into new row collections holding clones, so snapshots and the live layout
        /// never share Track objects or collections.
        /// </summary>
        private ObservableCollection<ObservableCollection<Track>> copyRowList(ObservableCollection<ObservableCollection<Track>> rowList)
        {
            ObservableCollection<ObservableCollection<Track>> copiedRowList = new ObservableCollection<ObservableCollection<Track>>();
            for (int i = 0; i < rowList.Count; i++)
            {
                ObservableCollection<Track> copiedList = new ObservableCollection<Track>();
                copiedRowList.Add(copiedList);
                foreach (Track track in rowList[i])
                {
                    copiedList.Add((Track)track.Clone());
                }
            }
            return copiedRowList;
        }

        /// <summary>
        /// Appends saved clips by row index into the existing rows without clearing or cloning
        /// them. The saved layout may not have more rows than m_rowList.
        /// </summary>
        public void LoadManagerRowListFromSavedProject(ObservableCollection<ObservableCollection<Track>> rowList)
        {
            for (int i = 0; i < rowList.Count; i++)
            {
                foreach (Track track in rowList[i])
                {
                    m_rowList[i].Add(track);
                }
            }
        }

        /// <summary>
        /// Snapshots the current layout as an isolated copy, untouched by later edits.
        /// </summary>
        public void CreateUndoPoint()
        {
            m_UndoStack.PushState(copyRowList(m_rowList));
        }

        public void Undo()
        {
            // A fresh copy replaces m_rowList, so edits after undo cannot change the history. Row
            // collections obtained earlier through GetRow no longer belong to the layout. A null
            // state leaves the layout as it is, and CollectionChanged is still raised.
            ObservableCollection<ObservableCollection<Track>> undoRowList = m_UndoStack.Undo();
            if (undoRowList != null)
            {
                m_rowList = copyRowList(undoRowList);
            }
            CollectionChanged();
        }

        public void Redo()
        {
            // Mirrors Undo in the other direction, again swapping in a copy.
            ObservableCollection<ObservableCollection<Track>> redoRowList = m_UndoStack.Redo();
            if (redoRowList != null)
            {
                m_rowList = copyRowList(redoRowList);
            }
            CollectionChanged();
        }

        public bool CanDoRedo
        {
            get { return m_UndoStack.CanDoRedo; }
        }

        public bool CanDoUndo
        {
            get { return m_UndoStack.CanDoUndo; }
        }

        /// <summary>
        /// Resets marker history with an empty list as its base state unless bAddEmptyEntry is
        /// false.
        /// </summary>
        internal void ClearUndoStackCut(bool bAddEmptyEntry = true)
        {
            m_UndoStackCutMarks.Clear();
            if (bAddEmptyEntry == false)
                return; // do not add empty entry. Needed when loading projects
            m_UndoStackCutMarks.PushState(new List<double>());
        }

        public List<double> CutMarkers
        {
            // The getter hands out the live list. Changes made through it raise no
            // CollectionChanged and reach undo history only through CreateUndoPointCut.
            get { return m_pCutMarkers; }
            set { m_pCutMarkers = value; }
        }

        public void CreateUndoPointCut()
        {
            // Copies the list so later marker edits leave the snapshot alone.
            m_UndoStackCutMarks.PushState(new List<double>(m_pCutMarkers));
        }

        public void UndoCut()
        {
            // As with Undo, a copy replaces the marker list, so lists obtained earlier from
            // CutMarkers are no longer the current ones.
            List<double> undoCutMarkers = m_UndoStackCutMarks.Undo();
            if (undoCutMarkers != null)
            {
                m_pCutMarkers = new List<double>(undoCutMarkers);
            }
            CollectionChanged();
        }

        public void RedoCut()
        {
            List<double> redoCutMarkers = m_UndoStackCutMarks.Redo();
            if (redoCutMarkers != null)
            {
                m_pCutMarkers = new List<double>(redoCutMarkers);
            }
            CollectionChanged();
        }

        public bool CanDoRedoCut
        {
            get { return m_UndoStackCutMarks.CanDoRedo; }
        }

        public bool CanDoUndoCut
        {
            get { return m_UndoStackCutMarks.CanDoUndo; }
        }
    }
}
