/*
 * Names the track type the canvas compares with: an audio fragment, as opposed to a silent track.
 */
namespace MusicStudio.Classes.Editor
{
    public static class TrackType
    {
        public const Track.TrackTypeEnum TT_Frag = Track.TrackTypeEnum.Normal;
    }
}
