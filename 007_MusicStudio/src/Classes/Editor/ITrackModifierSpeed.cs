/*
 * A modifier that changes the playing speed of its track; Track.SpeedFactor multiplies the
 * factors of all of them.
 */
namespace MusicStudio.Classes.Editor
{
    public interface ITrackModifierSpeed : ITrackModifier
    {
        double SpeedFactor { get; }
    }
}
