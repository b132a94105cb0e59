// Stand-in for the YouTube web service behind portal: video uploads (title, description, tags), kept under
// <data>/youtube/videos.
namespace WebServices
{
    public class YoutubeService : VideoService
    {
        public YoutubeService(string dataFolder) : base(dataFolder, "youtube")
        {
        }
    }
}
