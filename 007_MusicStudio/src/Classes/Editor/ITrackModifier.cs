/*
 * A change applied to a span of a track's source time (fade, speed, tempo, pitch, equalizer).
 * Timestamp is in source seconds; the canvas and the engine place it on the timeline at
 * Timestamp - SourceStartTime + TrackStart.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public interface ITrackModifier : ICloneable
    {
        double Timestamp { get; set; }
        double Duration { get; set; }

        /// <summary>
        /// Shortens this modifier to end at the cut and returns the rear part; null unless the cut
        /// lies strictly inside the span.
        /// </summary>
        ITrackModifier CutAt(double fAtTimeStamp);
    }
}
