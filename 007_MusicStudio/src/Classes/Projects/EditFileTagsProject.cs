/*
 * Project of the tag editing job: the files are chosen and their tags edited on the file page;
 * the progress page then writes the edited tags into the files through an EditFileTagsWorker.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
    public class EditFileTagsProject : MusicTracksProject
    {
        public EditFileTagsProject()
        {
            editFileTags = true;
            HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
        }

        public override string ID
        {
            get { return "editfiletags"; }
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.EditFileTagsProject.TracklistDescription", "Please add the files whose tags you want to edit."); }
        }

        public override IWorker CreateWorker()
        {
            return new EditFileTagsWorker(this, false);
        }

        /// <summary>
        /// Nothing of this job is kept between runs.
        /// </summary>
        public override void Load(string baseID)
        {
        }

        public override void Store(string baseID)
        {
        }
    }
}
