/*
 * Pitch factor over a span of a clip's source time, 1 by default. The factory covers the clip's
 * whole source window. CutAt splits the span at a source timestamp, and both halves keep the same
 * factor.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierPitch : ITrackModifier, ICloneable
    {
        public TrackModifierPitch()
        {
            PitchFactor = 1;
        }

        public static TrackModifierPitch createPitchModifier(double fPitchFactor, Track parentTrack)
        {
            TrackModifierPitch pitchModifier = new TrackModifierPitch();
            pitchModifier.PitchFactor = fPitchFactor;
            pitchModifier.Duration = parentTrack.SourceEndTime - parentTrack.SourceStartTime;
            pitchModifier.Timestamp = parentTrack.SourceStartTime;
            return pitchModifier;
        }

        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            // Only a cut strictly inside the span splits it, and null is returned otherwise.
            // Example: Timestamp 2, Duration 8, cut at 5: this keeps 2..5 (3) and the returned
            // part covers 5..10 (5).
            if (Timestamp < fAtTimeStamp && Timestamp + Duration > fAtTimeStamp)
            {
                TrackModifierPitch newModifier = (TrackModifierPitch)this.Clone();
                newModifier.Timestamp = fAtTimeStamp;
                Duration = fAtTimeStamp - Timestamp;
                newModifier.Duration = newModifier.Duration - this.Duration;
                newModifier.PitchFactor = this.PitchFactor;

                return newModifier;
            }
            return null;
        }

        public double Timestamp
        {
            get;
            set;
        }

        public double Duration
        {
            get;
            set;
        }

        public double PitchFactor
        {
            get;
            set;
        }

        public object Clone()
        {
            return new TrackModifierPitch()
            {
                PitchFactor = this.PitchFactor,
                Duration = this.Duration,
                Timestamp = this.Timestamp
            };
        }
    }
}
