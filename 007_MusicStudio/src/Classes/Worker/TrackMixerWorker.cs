/*
 * Mixes the checked tracks of a TrackMixerProject into one file, in list order: each track plays
 * at its speed factor (when the project adjusts speeds), from its recommended start to its
 * recommended end (when the project asks for them), and fades into the next one over the
 * project's fade duration. The tracks become one track XML that the audio engine renders and a
 * TrackConverter encodes. A cue sheet with one entry per track can be written beside the mix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CueSheet.Interop;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes.Worker
{
    public class TrackMixerWorker : WorkerBase
    {
        private readonly TrackMixerProject project;

        public TrackMixerWorker(TrackMixerProject project)
        {
            this.project = project;
        }

        protected override void DoExecute()
        {
            if (string.IsNullOrEmpty(project.Filename))
            {
                throw new ArgumentException("TrackMixerWorker - no file name");
            }
            List<MusicTrack> tracks = project.Tracks.Where(track => track.IsChecked).ToList();
            if (tracks.Count == 0)
            {
                throw new ArgumentException(Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Error.NoTracks", "There are no tracks to mix."));
            }

            List<Track> mix = createMix(tracks);
            Peru.Uri folder = Utils.ClonePeruUri(project.SelectedFolder);
            if (folder == null || folder.IsEmpty)
            {
                folder = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Music);
            }
            try
            {
                Peru.Uri target = renderTrackXml(TrackXmlWriter.createXmlFromTracklist(mix), project.Codec, folder, project.Filename, Types.ProgressType.MIXING,
                    Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Progress", "Mixing: %FILENAME%"), 0, 1);
                if (target != null)
                {
                    if (project.DoCreateCueSheet)
                    {
                        writeCueSheet(target, tracks, mix);
                    }
                    target.Dispose();
                }
            }
            finally
            {
                folder.Dispose();
                foreach (Track track in mix)
                {
                    track.Dispose();
                }
            }
        }

        /// <summary>
        /// The tracks on one timeline: each one starts a fade duration before the previous one
        /// ends, fading in while that one fades out.
        /// </summary>
        private List<Track> createMix(List<MusicTrack> tracks)
        {
            double fFade = Math.Max(0, project.FadeDuration);
            List<Track> mix = new List<Track>();
            foreach (MusicTrack musicTrack in tracks)
            {
                // The recommended times are seconds into the track's own part of its file.
                double fFrom = 0;
                double fTo = musicTrack.Length;
                if (project.UseRecommendedTrackTimes && musicTrack.RecommendedEndTime > musicTrack.RecommendedStartTime)
                {
                    fFrom = musicTrack.RecommendedStartTime;
                    fTo = musicTrack.RecommendedEndTime;
                }
                Track track = new Track(musicTrack.SourceURI, musicTrack.SourceStartTime + fFrom, musicTrack.SourceStartTime + fTo);
                // The speed comes first: the fades are placed on the sped-up track.
                if (project.AdjustTrackSpeeds && !Utils.IsDoubleEqual(musicTrack.SpeedFactor, 1))
                {
                    track.TrackModifier.Add(TrackModifierSpeed.createSpeedModifier(musicTrack.SpeedFactor, track));
                }
                if (mix.Count > 0)
                {
                    track.TrackStart = Math.Max(0, mix[mix.Count - 1].TrackEnd - fFade);
                    if (fFade > 0)
                    {
                        track.TrackModifier.Add(TrackModifierFade.createFadeInModifier(fFade, track));
                        mix[mix.Count - 1].TrackModifier.Add(TrackModifierFade.createFadeOutModifier(fFade, mix[mix.Count - 1]));
                    }
                }
                mix.Add(track);
            }
            return mix;
        }

        /// <summary>
        /// Writes mix.cue beside the mix: the mix as its one file, and a track for each mixed
        /// track, starting where that track starts in the mix.
        /// </summary>
        private void writeCueSheet(Peru.Uri mixFile, List<MusicTrack> tracks, List<Track> mix)
        {
            Peru.Uri cueFile = Peru.Pathes.NativePathToUri(System.IO.Path.ChangeExtension(Peru.Pathes.UriToNativePath(mixFile), CueSheetFile.COMMON_FILE_EXTENSION));
            using (CueSheetFile sheet = new CueSheetFile())
            {
                sheet.Album = project.Filename;
                using (CueSheetFileEntry file = sheet.AddFile(mixFile))
                {
                    for (int i = 0; i < tracks.Count; i++)
                    {
                        using (CueSheetTrack cueTrack = file.AddTrack())
                        {
                            cueTrack.Title = tracks[i].TitleOrFilename;
                            cueTrack.Performer = tracks[i].Artist;
                            cueTrack.Album = tracks[i].Album;
                            cueTrack.SetIndexTime(1, mix[i].TrackStart);
                        }
                    }
                }
                if (!sheet.Save(cueFile, true))
                {
                    throw new Exception(Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Error.CueSheet", "The cue sheet could not be written."));
                }
            }
            DoneFiles.Add(cueFile.ToString());
            cueFile.Dispose();
        }
    }
}
