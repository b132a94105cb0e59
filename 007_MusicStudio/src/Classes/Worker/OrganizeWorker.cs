/*
 * Copies the checked tracks of an OrganizeProject into the selected folder, each under the path
 * its tags give the project's pattern (subfolders included), keeping its own extension. The
 * sources stay where they are. A copy stopped by an abort or an error is removed again; after an
 * error the user is asked whether to go on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes.Worker
{
    internal class OrganizeWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private readonly OrganizeProject project;

        public OrganizeWorker(OrganizeProject project)
        {
            this.project = project;
        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new ArgumentNullException("OrganizeWorker - project = null");
            }
            // Unlike other workers, this one has no fallback to the source's folder: every copy
            // goes below the selected folder, so an empty folder stops the job before any file is
            // touched.
            if (project.SelectedFolder == null || project.SelectedFolder.IsEmpty)
            {
                throw new ArgumentNullException("OrganizeWorker - folder = null");
            }

            string progressText = Lang._("MusicStudio.OrganizeWorker.Progress.Copying", "Copying: %FILE%");
            // The index and count passed on for progress refer to this checked list, so unchecked
            // tracks take no share of the progress bar.
            List<MusicTrack> tracks = project.Tracks.Where(t => t.IsChecked).ToList();
            for (int i = 0; i < tracks.Count && !Aborted; i++)
            {
                MusicTrack track = tracks[i];
                // The pattern may produce subfolders, and the source's own extension is appended,
                // because the bytes are copied unchanged rather than converted.
                string sRelativePath = FilenameGenerator.Generate(track, project.OutputFormat) + track.SourceURI.FileExtension;
                using (Peru.Uri target = FilenameGenerator.GenerateTargetUri(project.SelectedFolder, sRelativePath, true))
                {
                    try
                    {
                        copyFile(Peru.Pathes.UriToNativePath(track.SourceURI), Peru.Pathes.UriToNativePath(target), progressText.Replace("%FILE%", track.Filename), i, tracks.Count);
                        // An abort during the copy makes copyFile return normally after deleting
                        // the partial file, so that track is counted neither done nor failed.
                        if (!Aborted)
                        {
                            DoneFiles.Add(track.SourceURI.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Info("OrganizeWorker - Error while copying");
                        log.Exception(ex);
                        FailedFiles.Add(track.SourceURI.ToString());
                        LastError = ex;
                        LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.OrganizeWorker", "Could not copy all files. Please check the Log for details.");
                        string question = Lang._("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker", "Could not copy the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                        // Declining sets Aborted, which the loop condition checks before the next
                        // track.
                        if (!DoAskForContinue(question.Replace("%FILENAME%", track.SourceURI.Filename).Replace("%ERROR%", ex.Message) + "\n", 30, true))
                        {
                            Aborted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies in blocks of 1 MiB, reporting the share of the file done within the track's
        /// share of the job; an unfinished copy is deleted.
        /// </summary>
        private void copyFile(string source, string target, string progressText, int index, int count)
        {
            bool bComplete = false;
            FileStream output = null;
            try
            {
                // Creates the subfolders the pattern produced; folders that already exist are left
                // as they are.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream input = File.OpenRead(source))
                using (output = new FileStream(target, FileMode.CreateNew))
                {
                    // 1 << 20 is 1,048,576 bytes per block.
                    byte[] buffer = new byte[1 << 20];
                    long done = 0;
                    int read;
                    // Aborted is tested before each read, so a stop takes effect within one block.
                    while (!Aborted && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        // For example, 3 MiB of a 12 MiB file gives a fraction of 0.25 within the
                        // track's share. An empty file ends the loop at its first read, so this
                        // division is never reached with a length of zero.
                        fireProgress(Types.ProgressType.COPYFILE, progressText, Utils.calculateAllProgress(done / (double)input.Length, index, count));
                    }
                }
                // This is set only after both streams are closed; an abort leaves it false, and
                // the copy is then deleted.
                bComplete = !Aborted;
            }
            finally
            {
                // Output stays null when opening the source failed or CreateNew found the target
                // already present. In that case no file is deleted, so an existing file at the
                // target path is kept.
                if (output != null && !bComplete)
                {
                    File.Delete(target);
                }
            }
        }
    }
}
