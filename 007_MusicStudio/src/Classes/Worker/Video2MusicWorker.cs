/*
 * Renders the timeline of a Video2MusicProject (or EditTracksProject) into one file: the engine
 * plays the project's track XML as an AudioSource, which a TrackConverter encodes with the chosen
 * codec into the selected folder (the user's Music folder when none is chosen). CutRoomWorker
 * renders its pieces through the same renderTrackXml.
 */
using System;

namespace MusicStudio.Classes.Worker
{
    public class Video2MusicWorker : WorkerBase
    {
        protected Projects.Video2MusicProject project;

        public Video2MusicWorker(Projects.Video2MusicProject project)
        {
            this.project = project;
        }

        protected override void DoExecute()
        {
            if (string.IsNullOrEmpty(project.TrackXml))
            {
                throw new ArgumentException("Video2MusicWorker - no track XML");
            }
            if (string.IsNullOrEmpty(project.Filename))
            {
                throw new ArgumentException("Video2MusicWorker - no file name");
            }
            Peru.Uri folder = Utils.ClonePeruUri(project.SelectedFolder);
            if (folder == null || folder.IsEmpty)
            {
                folder = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Music);
            }
            renderTrackXml(project.TrackXml, folder, project.Filename, 0, 1);
            folder.Dispose();
        }

        /// <summary>
        /// Renders one track XML with the project's codec (WorkerBase.renderTrackXml).
        /// </summary>
        protected Peru.Uri renderTrackXml(string sTrackXml, Peru.Uri folder, string sFilename, int nIndex, int nCount)
        {
            return renderTrackXml(sTrackXml, project.Codec, folder, sFilename, Types.ProgressType.ENCODING,
                Ash_Lang2.Interop.Lang._("MusicStudio.Video2MusicWorker.Progress", "Creating: %FILENAME%"), nIndex, nCount);
        }
    }
}
