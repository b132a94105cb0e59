/*
 * A track list whose tracks are brought to one tempo. The list raises PropertyChanged with the
 * names of these properties when they change, possibly from a worker thread.
 */
namespace MusicStudio.Interfaces
{
    public interface IBpmTrackList
    {
        /// <summary>
        /// The tempo of the list in beats per minute; negative while no track has one.
        /// </summary>
        double ListSpeedBpm { get; }
        bool DoDisplayTrackListBpmWarning { get; }
        bool IsLoadingBeatValues { get; }
        void ShowTrackListBpmWarning();
    }
}
