/*
 * Renders the timeline of a Video2MusicProject (or EditTracksProject) into one file: the engine
 * plays the project's track XML as an AudioSource, which a TrackConverter encodes with the chosen
 * codec into the selected folder (the user's Music folder when none is chosen). CutRoomWorker
 * renders its pieces through the same renderTrackXml.
 */
using System;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes.Worker
{
    public class Video2MusicWorker : WorkerBase
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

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
        /// Renders one track XML to folder/sFilename plus the codec's extension (made unique) and
        /// returns the file, or null after an abort (the partial file is deleted). Progress runs
        /// over the nIndex-th of nCount equal shares.
        /// </summary>
        protected Peru.Uri renderTrackXml(string sTrackXml, Peru.Uri folder, string sFilename, int nIndex, int nCount)
        {
            if (project.Codec == null)
            {
                throw new ArgumentException("Video2MusicWorker - codec = null");
            }
            string sName = sFilename + project.Codec.FileExtension[0];
            Peru.Uri target = FilenameGenerator.GenerateTargetUri(folder, sName, true);
            string sText = Ash_Lang2.Interop.Lang._("MusicStudio.Video2MusicWorker.Progress", "Creating: %FILENAME%").Replace("%FILENAME%", sName);
            log.Info("Video2MusicWorker - rendering " + target.ToString());

            using (AudioSource source = new AudioSource(sTrackXml, project.Codec.SampleRate, project.Codec.Channels, project.Codec.BytesPerSample))
            {
                if (!source.IsOk)
                {
                    throw new Exception(Ash_Lang2.Interop.Lang._("MusicStudio.Video2MusicWorker.Error.Source", "The audio of the edited files could not be read."));
                }
                TrackConverter converter = new TrackConverter(source, project.Codec, target, false);
                converter.ConvertCallback = (progress, streamIndex) =>
                {
                    fireProgress(Types.ProgressType.ENCODING, sText, Utils.calculateAllProgress(progress, nIndex, nCount));
                    return !Aborted;
                };
                converter.Execute();
            }

            if (Aborted)
            {
                if (Peru.System.FileExists(target))
                {
                    Peru.System.DeleteFile(target);
                }
                target.Dispose();
                return null;
            }
            DoneFiles.Add(target.ToString());
            return target;
        }
    }
}
