/*
 * Renders the pieces of a CutRoomProject, one file each: named after the project's file name, or
 * the source file's, with a running number when there are several; placed in the selected folder,
 * or next to the source. Each file gets the source file's tags where both formats hold tags.
 */
using System;

namespace MusicStudio.Classes.Worker
{
    public class CutRoomWorker : Video2MusicWorker
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private Projects.CutRoomProject cutRoomProject;

        public CutRoomWorker(Projects.CutRoomProject project)
            : base(project)
        {
            cutRoomProject = project;
        }

        protected override void DoExecute()
        {
            if (cutRoomProject.TrackXmlList == null || cutRoomProject.TrackXmlList.Count == 0 || cutRoomProject.SourceUri == null)
            {
                throw new ArgumentException("CutRoomWorker - nothing to cut");
            }
            string sBaseName = string.IsNullOrEmpty(cutRoomProject.Filename) ? Peru.Pathes.GetFileNameWithoutExtension(cutRoomProject.SourceUri) : cutRoomProject.Filename;
            Peru.Uri folder = Utils.ClonePeruUri(cutRoomProject.SelectedFolder);
            if (folder == null || folder.IsEmpty)
            {
                folder = cutRoomProject.SourceUri.ParentFolderURI;
            }

            // The source's tags, read into a track; pieces get no tags when they cannot be read.
            MusicTrack source = new MusicTrack();
            source.SourceURI = cutRoomProject.SourceUri;
            bool bCopyTags = source.SupportsFileTags;
            try
            {
                if (bCopyTags)
                {
                    using (TrackFileTag sourceTag = new TrackFileTag(source, source.SourceURI))
                    {
                        sourceTag.Load(true);
                    }
                }
            }
            catch (Exception exc)
            {
                log.Exception(exc);
                bCopyTags = false;
            }

            int nCount = cutRoomProject.TrackXmlList.Count;
            for (int i = 0; i < nCount && !Aborted; i++)
            {
                string sName = sBaseName + (nCount > 1 ? " " + (i + 1).ToString("00") : "");
                Peru.Uri target = renderTrackXml(cutRoomProject.TrackXmlList[i], folder, sName, i, nCount);
                if (target == null)
                {
                    break;
                }
                if (bCopyTags && Interop.Classes.FileTag.AreSupported(target))
                {
                    try
                    {
                        using (TrackFileTag tag = new TrackFileTag(source, target))
                        {
                            tag.Store(true);
                        }
                    }
                    catch (Exception exc)
                    {
                        log.Exception(exc);
                        LogFileContent += "Could not write file tags: " + exc.Message + Environment.NewLine;
                    }
                }
                target.Dispose();
            }
            folder.Dispose();
        }
    }
}
