// Stand-in for the Dailymotion web service behind portal: video uploads (title, description), kept under
// <data>/dailymotion/videos.
namespace WebServices
{
    public class DailymotionService : VideoService
    {
        public DailymotionService(string dataFolder) : base(dataFolder, "dailymotion")
        {
        }
    }
}
