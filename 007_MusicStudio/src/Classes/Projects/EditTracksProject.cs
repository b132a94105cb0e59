/*
 * The edit-files job: the multi-row editor page stores the timeline as track XML, which the
 * inherited Video2MusicWorker renders into one file.
 */
namespace MusicStudio.Classes.Projects
{
    public class EditTracksProject : Video2MusicProject
    {
        public override string ID
        {
            get { return "edittracks"; }
        }
    }
}
