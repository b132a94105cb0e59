/*
 * Backs the analysis results page: the current AnalyzeAudioFilesProject, its result lists with a
 * name each, and whether a repair has tracks to work on. TriggerUpdate makes the page read all of
 * them again, as after a run of the worker.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    public class AnalyzeFilesPageContext : BaseBindingItem
    {
        /// <summary>
        /// One result list as the page shows it.
        /// </summary>
        public class ResultList
        {
            public ResultList(string name, ObservableCollection<MusicTrack> tracks)
            {
                Name = name;
                Tracks = tracks;
            }

            public string Name { get; }
            public ObservableCollection<MusicTrack> Tracks { get; }
        }

        /// <summary>
        /// Null when the current project is no analysis project.
        /// </summary>
        public AnalyzeAudioFilesProject Project { get; private set; }

        public void SetProject(IProject project)
        {
            Project = project as AnalyzeAudioFilesProject;
            TriggerUpdate();
        }

        public void TriggerUpdate()
        {
            OnPropertyChanged("Project");
            OnPropertyChanged("Results");
            OnPropertyChanged("HasTracksWithMissingTags");
            OnPropertyChanged("HasTracksWithWrongCoversInTags");
            OnPropertyChanged("HasTracksWithControlCharactersInTags");
            OnPropertyChanged("HasTracksWithWrongExtension");
        }

        public List<ResultList> Results
        {
            get
            {
                List<ResultList> results = new List<ResultList>();
                if (Project != null)
                {
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.Ok", "Files without problems"), Project.Tracks_Ok));
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.MissingTags", "Files with missing tags"), Project.Tracks_MissingTags));
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.WrongCovers", "Files with damaged covers"), Project.Tracks_TagsWithWrongCovers));
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.WrongSigns", "Files with control characters in their tags"), Project.Tracks_TagsWithWrongSigns));
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.WrongExtension", "Files with a wrong extension"), Project.Tracks_WrongExtension));
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.Unsupported", "Unsupported files"), Project.Tracks_Unsupported));
                    results.Add(new ResultList(Lang._("MusicStudio.AnalyzeFilesPageContext.List.MissingFile", "Missing files"), Project.Tracks_MissingFile));
                }
                return results;
            }
        }

        public bool HasTracksWithMissingTags
        {
            get { return Project != null && Project.Tracks_MissingTags.Count > 0; }
        }

        public bool HasTracksWithWrongCoversInTags
        {
            get { return Project != null && Project.Tracks_TagsWithWrongCovers.Count > 0; }
        }

        public bool HasTracksWithControlCharactersInTags
        {
            get { return Project != null && Project.Tracks_TagsWithWrongSigns.Count > 0; }
        }

        public bool HasTracksWithWrongExtension
        {
            get { return Project != null && Project.Tracks_WrongExtension.Count > 0; }
        }
    }
}
