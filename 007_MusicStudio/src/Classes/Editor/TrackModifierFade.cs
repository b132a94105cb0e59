/*
 * Volume ramp on a clip over a span of source time, from StartValue to EndValue. The factories
 * build a full fade-in from the clip's source start and a fade-out ending at SourceStartTime plus
 * the clip's Duration. CutAt splits a ramp in two at a source timestamp and gives the cut point a
 * linearly interpolated level.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierFade : ITrackModifier, ICloneable
    {
        public static TrackModifierFade createFadeInModifier(double fDuration, Track parentTrack)
        {
            TrackModifierFade modifier = new TrackModifierFade();
            modifier.StartValue = 0;
            modifier.EndValue = 1;
            modifier.Duration = fDuration;
            modifier.Timestamp = parentTrack.SourceStartTime;
            return modifier;
        }

        public static TrackModifierFade createFadeOutModifier(double fDuration, Track parentTrack)
        {
            TrackModifierFade modifier = new TrackModifierFade();
            modifier.StartValue = 1;
            modifier.EndValue = 0;
            modifier.Duration = fDuration;
            // Example: source start 5, Duration 20 and a 3 s fade give Timestamp 22, so the ramp
            // ends at 25.
            modifier.Timestamp = parentTrack.SourceStartTime + (parentTrack.Duration - fDuration);
            return modifier;
        }

        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            // Only a cut strictly inside the span splits it; this keeps the front and the returned
            // clone takes the rear. Example: a ramp over 2..12 from 1 to 0, cut at 7, leaves the
            // front ending at 0.5 and the rear running 7..12 from 0.5.
            if (Timestamp < fAtTimeStamp && Timestamp + Duration > fAtTimeStamp)
            {
                TrackModifierFade newModifier = (TrackModifierFade)this.Clone();
                newModifier.Timestamp = fAtTimeStamp;
                double fOldDuration = Duration;
                Duration = fAtTimeStamp - Timestamp;
                newModifier.Duration = newModifier.Duration - this.Duration;

                this.EndValue = Duration / fOldDuration * (EndValue - StartValue) + StartValue;
                newModifier.StartValue = this.EndValue;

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

        public double StartValue
        {
            get;
            set;
        }

        public double EndValue
        {
            get;
            set;
        }

        public object Clone()
        {
            return new TrackModifierFade()
            {
                StartValue = this.StartValue,
                EndValue = this.EndValue,
                Duration = this.Duration,
                Timestamp = this.Timestamp
            };
        }
    }
}
