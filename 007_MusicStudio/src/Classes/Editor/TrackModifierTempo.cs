/*
 * Represents a tempo change over a time span of a track as a speed factor, with the pitch factor
 * kept as its reciprocal. createSpeedModifier sizes the change to the track's whole source span.
 * CutAt can split the span in two at a given time, and Clone copies it.
 */
using System.ComponentModel;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierTempo : ITrackModifierSpeed
    {
        public TrackModifierTempo()
        {
            this.SpeedFactor = 1.0d;
        }

        // from given music track
        static public TrackModifierTempo createSpeedModifier(double fSpeedFactor, Track parentTrack)
        {
            return new TrackModifierTempo
            {
                SpeedFactor = fSpeedFactor,
                Duration = (parentTrack.SourceEndTime - parentTrack.SourceStartTime),
                Timestamp = parentTrack.SourceStartTime
            };
        }

        /// <summary>
        /// Returns null unless the cut lies strictly inside the span. Otherwise this instance is
        /// shortened to end at the cut, and a clone covering the rest is returned. The clone is
        /// taken before shortening, and the right-hand duration is computed from the already
        /// shortened left one. Example: Timestamp 10, Duration 20, cut at 15 leaves this at 10..15
        /// (Duration 5) and returns 15..30 (Duration 20 - 5 = 15).
        /// </summary>
        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (this.Timestamp >= fAtTimeStamp || (this.Timestamp + this.Duration) <= fAtTimeStamp)
                return null;

            TrackModifierTempo trackModsSpeedRight = (TrackModifierTempo)Clone();
            trackModsSpeedRight.Timestamp = fAtTimeStamp;
            this.Duration = fAtTimeStamp - this.Timestamp;
            trackModsSpeedRight.Duration = trackModsSpeedRight.Duration - this.Duration;
            trackModsSpeedRight.SpeedFactor = this.SpeedFactor;
            return trackModsSpeedRight;
        }

        public double Timestamp{get;set;}
        public double Duration{get;set;}

        public double SpeedFactor{get;set;}

        /// <summary>
        /// Pitch is the reciprocal of SpeedFactor, so setting PitchFactor to 2 stores a SpeedFactor
        /// of 0.5.
        /// </summary>
        public double PitchFactor
        {
            get
            {
                return 1.0d / this.SpeedFactor;
            }

            set { this.SpeedFactor = 1.0d / value; }
        }

        public object Clone()
        {
            return new TrackModifierTempo
            {
                SpeedFactor = this.SpeedFactor,
                Duration = this.Duration,
                Timestamp = this.Timestamp
            };
        }
    }
}
