/*
 * Speed factor over a span of a clip's source time, 1 by default, also exposed as
 * ITrackModifierSpeed. The factory spans the clip's source window from SourceStartTime to
 * SourceEndTime. CutAt divides the span at a source timestamp, and both halves keep the factor.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierSpeed : ITrackModifierSpeed, ITrackModifier, ICloneable
    {
        public TrackModifierSpeed()
        {
            SpeedFactor = 1;
        }

        public static TrackModifierSpeed createSpeedModifier(double fSpeedFactor, Track parentTrack)
        {
            TrackModifierSpeed speedModifier = new TrackModifierSpeed();
            speedModifier.SpeedFactor = fSpeedFactor;
            speedModifier.Duration = parentTrack.SourceEndTime - parentTrack.SourceStartTime;
            speedModifier.Timestamp = parentTrack.SourceStartTime;
            return speedModifier;
        }

        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            // Only a cut strictly inside the span splits it. This keeps the front and the clone
            // the rear, so the two durations add up to the old one. Example: 0..12 cut at 4 gives
            // 4 and 8.
            if (Timestamp < fAtTimeStamp && Timestamp + Duration > fAtTimeStamp)
            {
                TrackModifierSpeed newModifier = (TrackModifierSpeed)this.Clone();
                newModifier.Timestamp = fAtTimeStamp;
                Duration = fAtTimeStamp - Timestamp;
                newModifier.Duration = newModifier.Duration - this.Duration;
                newModifier.SpeedFactor = this.SpeedFactor;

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

        public double SpeedFactor
        {
            get;
            set;
        }

        public object Clone()
        {
            return new TrackModifierSpeed()
            {
                SpeedFactor = this.SpeedFactor,
                Duration = this.Duration,
                Timestamp = this.Timestamp
            };
        }
    }
}
