/*
 * Models an audio track on the editor timeline: a slice of a source file, from SourceStartTime to
 * SourceEndTime, placed at TrackStart and changed by a list of modifiers. Duration, TrackEnd,
 * SpeedFactor and PitchFactor are computed on every read from the slice and the modifiers, so
 * changing a speed modifier moves TrackEnd at once. Waveform amplitudes are kept as loaded, and a
 * copy resampled for the current speed is cached. HandleSpeedChanged rescales modifier times and
 * clears that cache. CutAt splits one track into two at a timeline position, dividing the
 * modifiers between them, while Clone deep-copies the modifiers but shares the amplitude lists.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    internal class TrackConstants
    {
        public static readonly double TrackValueInterval = 0.01; //Min value for track/track modifiers timestamps
        public static readonly double HeaderPanelHeight = 40; //height of time bar
        public static readonly double TrackRowHeightDistance = 10; //distance between track rows
        public static readonly double TrackDistance = 0.001; //track min distance
        public static readonly double CutDeleteDistanceToHeaderPanel = 2;
        public static readonly double CutDeleteDistanceToCutMarker = 4; //distance of marker to track edge
        public static readonly double CutMoveIconHeight = 16; //height of normal mode icon
        public static readonly double CutMoveIconWidth = 16; //width of normal mode icon
        public static readonly double SnapDelta = 10; //delta for snapping 
    }
}

namespace MusicStudio.Classes.Editor
{
    public class Track : ICloneable, IDisposable
    {
        public enum TrackTypeEnum
        {
            Normal,
            Silent
        }
        /// <summary>
        /// A track made this way is Silent, has no Uri and an empty 0 to 0 source slice.
        /// </summary>
        public Track()
        {
            this.TrackType = TrackTypeEnum.Silent;
            Uri = null;
            init(0, 0);
        }
        public Track(Peru.Uri uri, double fSourceStartTime, double fSourceEndTime)
        {
            this.TrackType = TrackTypeEnum.Normal;
            SetUri(uri);
            init(fSourceStartTime, fSourceEndTime);
        }
        public Track(double fSourceStartTime, double fSourceEndTime, string sUri)
        {
            this.TrackType = TrackTypeEnum.Normal;
            SetUri(sUri);
            init(fSourceStartTime, fSourceEndTime);
        }
        /// <summary>
        /// The finalizer calls Dispose, so the Uri is released even when nobody disposed the track.
        /// </summary>
        ~Track()
        {
            Dispose();
        }
        private void init(double fSourceStartTime, double fSourceEndTime)
        {
            this.SourceStartTime = fSourceStartTime;
            this.SourceEndTime = fSourceEndTime;
            // Every constructor ends here, so TrackModifier is a list after construction until
            // someone reassigns it.
            this.TrackModifier = new List<ITrackModifier>();

            m_cachedLeftChannelAmplitudes = null;
            m_cachedRightChannelAmplitudes = null;
        }

        public List<ITrackModifier> TrackModifier { get; set; }
        /// <summary>
        /// Matches the exact runtime type only, so a modifier whose type derives from T is not
        /// returned.
        /// </summary>
        public T GetFirstTrackModifierOfType<T>() where T : class
        {
            foreach (ITrackModifier modifier in TrackModifier)
            {
                if (modifier.GetType().Equals(typeof(T)))
                {
                    return modifier as T;
                }
            }
            return null;
        }

        public void RemoveAllModifierOfType(Type type)
        {
            // Also an exact-type match; modifiers of derived types stay in the list.
            TrackModifier.RemoveAll(modifier => { return modifier.GetType().Equals(type); });
        }

        public void HandleSpeedChanged(double fOldSpeedFactor)
        {
            // Call this after the speed has changed, passing the old factor; each modifier's
            // offset from SourceStartTime is scaled by old over new speed, as is its duration.
            // Example: source start 2, old speed 1, new speed 2, and a modifier at 5 lasting 1
            // moves to (5-2)*0.5+2 = 3.5 and lasts 0.5.
            double fDiffFactor = fOldSpeedFactor / this.SpeedFactor;
            foreach (ITrackModifier modifier in TrackModifier)
            {
                modifier.Timestamp = (modifier.Timestamp - this.SourceStartTime) * fDiffFactor + this.SourceStartTime;
                modifier.Duration = modifier.Duration * fDiffFactor;
            }

            // The cached waveforms depend on the speed; clearing them makes the next read rebuild
            // them for the new factor.
            m_cachedLeftChannelAmplitudes = null;
            m_cachedRightChannelAmplitudes = null;
        }

        public TrackTypeEnum TrackType { get; set; }
        public Peru.Uri Uri { get; protected set; }
        public void SetUri(Peru.Uri uri)
        {
            // A null or empty Uri becomes SetUri(string.Empty); otherwise the string form is
            // parsed into a new Uri owned by this track, and the caller keeps its own instance.
            if (uri == null || uri.IsEmpty)
            {
                SetUri(string.Empty);
                return;
            }
            else
            {
                SetUri(uri.ToString());
            }
        }
        public void SetUri(string sUri)
        {
            // The old Uri is disposed before it is replaced because the track owns it.
            if (Uri != null) { Uri.Dispose(); }
            Uri = Utils.PeruUriFromString(sUri);
        }
        public double SourceStartTime { get; set; }
        public double SourceEndTime { get; set; }

        public double Duration
        {
            get
            {
                return getDurationForSpeedFactor(SpeedFactor);
            }
        }
        public double getDurationForSpeedFactor(double fSpeedFactor)
        {
            // Source time divided by speed gives timeline time; example: source 4 to 10 at speed 2
            // lasts 3 seconds on the timeline.
            return (SourceEndTime - SourceStartTime) / fSpeedFactor;
        }
        public bool IsInside(Range range)
        {
            // True when the range's To or From falls within the track, or the track lies wholly
            // inside the range; all ends are inclusive. Example: track 2 to 5 with range 4 to 8
            // matches through From 4.
            return (TrackStart <= range.To && TrackEnd >= range.To) ||
                (TrackStart <= range.From && TrackEnd >= range.From) ||
                (TrackStart >= range.From && TrackEnd <= range.To);
        }
        public double TrackStart { get; set; }
        public double TrackEnd
        {
            get
            {
                return TrackStart + Duration;
            }
        }
        public double SpeedFactor
        {
            get
            {
                // Speed modifiers combine by multiplying, so factors 2 and 1.5 give 3; with no
                // speed modifier the factor is 1.
                double fSpeedFactor = 1;
                foreach (ITrackModifier modifier in TrackModifier)
                {
                    ITrackModifierSpeed modifierSpeed = modifier as ITrackModifierSpeed;
                    if (modifierSpeed != null)
                    {
                        fSpeedFactor *= modifierSpeed.SpeedFactor;
                    }
                }
                return fSpeedFactor;
            }
        }
        public double PitchFactor
        {
            get
            {
                // Pitch and tempo modifiers both count; a tempo modifier adds its own pitch factor
                // to the product.
                double fPitchFactor = 1;
                foreach (ITrackModifier modifier in TrackModifier)
                {
                    TrackModifierPitch pitchModifier = modifier as TrackModifierPitch;
                    if (pitchModifier != null)
                    {
                        fPitchFactor *= pitchModifier.PitchFactor;
                    }
                    TrackModifierTempo tempoModifier = modifier as TrackModifierTempo;
                    if (tempoModifier != null)
                    {
                        fPitchFactor *= tempoModifier.PitchFactor;
                    }
                }
                return fPitchFactor;
            }
        }

        public static bool isChangedSpeedOrPitchFactor(double fFactor)
        {
            // Uses Utils.IsDoubleEqual rather than ==, so tiny floating-point differences from 1
            // still count as unchanged.
            return !Utils.IsDoubleEqual(fFactor, 1.0);
        }

        /// <summary>
        /// The real lists hold amplitudes as loaded; the cached lists hold them resampled for
        /// SpeedFactor and are built lazily on read.
        /// </summary>
        private List<float> m_realLeftChannelAmplitudes = null;
        private List<float> m_realRightChannelAmplitudes = null;
        private List<float> m_cachedLeftChannelAmplitudes = null;
        private List<float> m_cachedRightChannelAmplitudes = null;
        public List<float> LeftChannelAmplitudes
        {
            get
            {
                // Without real data there is nothing to resample, so null is returned and nothing
                // is cached.
                if (m_realLeftChannelAmplitudes == null) { return null; }
                if (m_cachedLeftChannelAmplitudes == null)
                {
                    // The cache keeps the factor from the first read; later speed changes reach it
                    // only through HandleSpeedChanged or by setting the real list again.
                    m_cachedLeftChannelAmplitudes = createInterpolatedAmplitudeList(m_realLeftChannelAmplitudes, SpeedFactor);
                }
                return m_cachedLeftChannelAmplitudes;
            }
        }
        public List<float> RealLeftChannelAmplitudes
        {
            get { return m_realLeftChannelAmplitudes; }
            // New real data drops the cached copy, so it is rebuilt from the new list on the next
            // read.
            set { m_realLeftChannelAmplitudes = value; m_cachedLeftChannelAmplitudes = null; }
        }
        public List<float> RightChannelAmplitudes
        {
            get
            {
                if (m_realRightChannelAmplitudes == null) { return null; }
                if (m_cachedRightChannelAmplitudes == null)
                {
                    m_cachedRightChannelAmplitudes = createInterpolatedAmplitudeList(m_realRightChannelAmplitudes, SpeedFactor);
                }
                return m_cachedRightChannelAmplitudes;
            }
        }
        public List<float> RealRightChannelAmplitudes
        {
            get { return m_realRightChannelAmplitudes; }
            set { m_realRightChannelAmplitudes = value; m_cachedRightChannelAmplitudes = null; }
        }
        private static List<float> createInterpolatedAmplitudeList(List<float> srcList, double fSpeedFactor)
        {
            // When the factor counts as 1, the source list itself is returned, not a copy, so the
            // real and the resampled property then return the same list instance.
            if (srcList == null || !isChangedSpeedOrPitchFactor(fSpeedFactor)) { return srcList; }
            List<float> dstList = new List<float>();

            int srcSampleCount = srcList.Count;
            // Example: 100 samples at speed 0.5 give 200 target samples, and at speed 2 they give
            // 50.
            int dstSampleCount = (int)Math.Floor(srcSampleCount / fSpeedFactor);

            // A size change of fewer than three samples returns the source unchanged; this also
            // covers an empty list, which never reaches the indexing below.
            if (Math.Abs(srcSampleCount - dstSampleCount) < 3)
            {
                return srcList;
            }

            dstList.Add(srcList[0]);

            int iPrev = 0;
            for (int iSrcIndex = 1; iSrcIndex < srcSampleCount; iSrcIndex++)
            {
                // Maps each source index onto the target scale with integer division; for 10
                // source and 20 target samples, index 1 maps to 1*19/9 = 2.
                int iCurrent = (int)((long)iSrcIndex * (dstSampleCount - 1) / (srcSampleCount - 1));
                int ictu = iCurrent - iPrev;
                float diffPrevCurAmp = srcList[iSrcIndex] - srcList[iSrcIndex - 1];

                // When the target index advanced, values are interpolated linearly between the
                // previous and the current source sample, ending on the current one; when it did
                // not, as when shrinking, nothing is added.
                for (int ictui = 1; ictui <= ictu; ictui++)
                {
                    dstList.Add(srcList[iSrcIndex - 1] + diffPrevCurAmp * ictui / ictu);
                }

                iPrev = iCurrent;
            }
            return dstList;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Writes every public property found by reflection on its own line, and skips getters
            // that throw, so logging a track in any state still produces text.
            builder.Append(base.ToString());
            builder.Append("\n");
            foreach (System.Reflection.PropertyInfo pi in this.GetType().GetProperties())
            {
                try
                {
                    object value = pi.GetValue(this, null);
                    builder.AppendLine(pi.Name + ": " + ((value == null) ? "null" : value.ToString()));
                }
                catch (Exception) { }
            }
            return builder.ToString();
        }
        
        /// <summary>
        /// Shared logger for the warnings and notes written by CutAt.
        /// </summary>
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Splits at a timeline position: this track keeps the left part, and the returned track
        /// holds the right part, starting fSilenceBetweenTracks after the cut. It returns null when
        /// the position lies outside the track or the right part would be empty. Example at speed
        /// 1: a track at 10 on source 0 to 20, cut at 14, leaves this track on source 0 to 4 and
        /// the new track on source 4 to 20 starting at 14 plus the silence.
        /// </summary>
        public Track CutAt(double fAtTimeStamp, double fSilenceBetweenTracks = 0)
        {
            if (this.TrackStart > fAtTimeStamp || this.TrackEnd < fAtTimeStamp)
            {
                log.Warning("Track.CutAt: Track outside split timestamp (split time: " + fAtTimeStamp.ToString() + " ): " + this.ToString());
                return null;
            }
            Track peekTrack = (Track)this.Clone();
            if (peekTrack == null)
            {
                log.Warning("could not split track (timestamp: " + fAtTimeStamp.ToString() + ").");
            }
            // Read once before the modifier lists are reassigned below, so both halves are
            // computed with the same factor.
            double fSpeedFactor = this.SpeedFactor;

            double fSourceCutPos = fAtTimeStamp - this.TrackStart;
            this.SourceEndTime = this.SourceStartTime + fSourceCutPos * fSpeedFactor;
            peekTrack.SourceStartTime += (fSourceCutPos * fSpeedFactor);
            peekTrack.TrackStart = fAtTimeStamp + fSilenceBetweenTracks;

            if (peekTrack.Duration <= 0)
            {
                log.Info("Track.CutAt: Cut empty track (split time: " + fAtTimeStamp.ToString() + " ): " + this.ToString());
                return null;
            }

            // The clone's modifier copies are thrown away; instead the original modifiers are
            // divided between the two tracks by where they lie relative to the cut.
            List<ITrackModifier> tmpModifierList = this.TrackModifier;
            this.TrackModifier = new List<ITrackModifier>();
            peekTrack.TrackModifier = new List<ITrackModifier>();

            // The position on the source side that modifier timestamps are compared with.
            double fAtSourceTimestamp = fSourceCutPos + this.SourceStartTime;
            foreach (ITrackModifier modifier in tmpModifierList)
            {
                double fModifierStart = modifier.Timestamp;
                double fModifierEnd = fModifierStart + modifier.Duration;
                // A modifier ending at or before the cut stays with this track, and one starting
                // at or after it goes to the new track.
                if (fModifierEnd <= fAtSourceTimestamp)
                {
                    //left modifier (inside left track)
                    this.TrackModifier.Add(modifier);
                }
                else if (fModifierStart >= fAtSourceTimestamp)
                {
                    //right modifier (inside right track)
                    peekTrack.TrackModifier.Add(modifier);
                }
                else if (fModifierStart < fAtSourceTimestamp && fAtSourceTimestamp < fModifierEnd)
                {
                    //cut modifier (half inside left, half inside right)
                    ITrackModifier rightModifier = modifier.CutAt(fAtSourceTimestamp);
                    // A failed modifier split is only logged; the original object stays with this
                    // track, and the new track gets the returned rear part only when there is one.
                    if (rightModifier == null)
                    {
                        log.Warning("could not split track modifier (modifier timestamp: " + fAtSourceTimestamp.ToString() + " / track split time: " + fAtTimeStamp.ToString() + " ): " + modifier.ToString());
                    }
                    this.TrackModifier.Add(modifier);
                    if (rightModifier != null) { peekTrack.TrackModifier.Add(rightModifier); }
                }
            }
            // Modifier times are the source start plus the offset on the timeline, and the new
            // track's source start moved by the cut times the speed, so its modifiers move by the
            // difference to keep their places on the timeline; at speed 1 that is 0.
            foreach (ITrackModifier modifier in peekTrack.TrackModifier)
            {
                modifier.Timestamp += peekTrack.SourceStartTime - fAtSourceTimestamp;
            }
            
            return peekTrack;
        }

        #region ICloneable Members

        public object Clone()
        {
            // Built from the parameterless constructor, then each value is copied over.
            Track track = new Track();
            track.TrackType = this.TrackType;
            // SetUri parses the string form into a new Uri, so each clone owns and disposes its
            // own.
            track.SetUri(this.Uri);
            track.SourceStartTime = this.SourceStartTime;
            track.SourceEndTime = this.SourceEndTime;
            track.TrackStart = this.TrackStart;
            // The amplitude lists are shared by reference, and setting them leaves the clone's
            // cache empty, so it is built on the clone's first read.
            track.RealLeftChannelAmplitudes = this.RealLeftChannelAmplitudes;
            track.RealRightChannelAmplitudes = this.RealRightChannelAmplitudes;
            track.TrackModifier = new List<ITrackModifier>();
            foreach (ITrackModifier modifier in this.TrackModifier)
            {
                // Modifiers are cloned, so changing the copy's modifiers leaves this track
                // untouched.
                track.TrackModifier.Add((ITrackModifier)modifier.Clone());
            }
            return track;
        }

        #endregion

		/// <summary>
		/// Diese Funktion gibt alle allozierten Ressourcen wieder frei.
		/// </summary>
        protected bool m_bIsDisposed = false;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			// Runs once; the Synchronized attribute locks the instance, so a direct Dispose and
			// the finalizer cannot dispose the Uri together.
			if (!m_bIsDisposed)
			{
                if (Uri != null) { Uri.Dispose(); }
                Uri = null; 
			}

			m_bIsDisposed = true;
		}

        /// <summary>
        /// Diese Funktion gibt alle allozierten (unmanagten) Resourcen wieder frei.
        /// </summary>
        public virtual void Dispose()
		{
			// gibt alle allozierten Ressourcen wieder frei
            DisposeInstance();

			// sagt dem Garbage Collector das es dieses Object nicht mehr abbauen muss
			GC.SuppressFinalize(this);
		}
    }
}
