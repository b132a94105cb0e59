/*
 * Project of the analysis job. The added files wait in Tracks_ForAnalysis; the analysis worker
 * sorts them into the result lists, and a repair step takes the tracks of one result list, repairs
 * them and hands them back for another analysis. CurrentWorkerAction names the step the next
 * worker runs, and Tracks is the list that step works on (the one the track list shows). The
 * worker's list changes are applied on the UI thread while the worker waits, since it reads the
 * lists right afterwards. Every file is taken, even one that does not play: the analysis sorts it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using static MusicStudio.Classes.Worker.AnalyzeAudioFilesWorker.UpdateResultAction;

namespace MusicStudio.Classes.Projects
{
    public class AnalyzeAudioFilesProject : MusicTracksProject
    {
        public enum WorkerActions
        {
            ACTION_Analyze,
            ACTION_SaveUpdatedFileTags,
            ACTION_CorrectWrongCoverArts,
            ACTION_CorrectWrongSignsInFileTags,
            ACTION_CorrectFileExtension
        }

        private WorkerActions m_currentWorkerAction = WorkerActions.ACTION_Analyze;
        private readonly Dictionary<TargetLists, ObservableCollection<MusicTrack>> m_lists = new Dictionary<TargetLists, ObservableCollection<MusicTrack>>();

        public AnalyzeAudioFilesProject()
        {
            editFileTags = true;
            doAddAllFiles = true;
            HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
            m_lists[TargetLists.LIST_ANALYZE] = tracks;
            foreach (TargetLists list in new[] { TargetLists.LIST_MISSING_TAGS, TargetLists.LIST_WRONG_EXTENSION, TargetLists.LIST_WRONG_SIGNS_IN_TAGS,
                TargetLists.LIST_WRONG_COVERS_IN_TAGS, TargetLists.LIST_OK, TargetLists.LIST_UNSUPPORTED, TargetLists.LIST_MISSING_FILE })
            {
                m_lists[list] = new ObservableCollection<MusicTrack>();
            }
        }

        public override string ID
        {
            get { return "analyze"; }
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.AnalyzeAudioFilesProject.TracklistDescription", "Please add files to be analyzed."); }
        }

        public WorkerActions CurrentWorkerAction
        {
            get { return m_currentWorkerAction; }
            set
            {
                m_currentWorkerAction = value;
                OnPropertyChanged("CurrentWorkerAction");
                OnPropertyChanged("Tracks");
            }
        }

        /// <summary>
        /// The list the current action works on.
        /// </summary>
        public override ObservableCollection<MusicTrack> Tracks
        {
            get
            {
                switch (m_currentWorkerAction)
                {
                    case WorkerActions.ACTION_SaveUpdatedFileTags:
                        return Tracks_MissingTags;
                    case WorkerActions.ACTION_CorrectWrongCoverArts:
                        return Tracks_TagsWithWrongCovers;
                    case WorkerActions.ACTION_CorrectWrongSignsInFileTags:
                        return Tracks_TagsWithWrongSigns;
                    case WorkerActions.ACTION_CorrectFileExtension:
                        return Tracks_WrongExtension;
                    default:
                        return Tracks_ForAnalysis;
                }
            }
        }

        public ObservableCollection<MusicTrack> Tracks_ForAnalysis { get { return m_lists[TargetLists.LIST_ANALYZE]; } }
        public ObservableCollection<MusicTrack> Tracks_MissingTags { get { return m_lists[TargetLists.LIST_MISSING_TAGS]; } }
        public ObservableCollection<MusicTrack> Tracks_Ok { get { return m_lists[TargetLists.LIST_OK]; } }
        public ObservableCollection<MusicTrack> Tracks_WrongExtension { get { return m_lists[TargetLists.LIST_WRONG_EXTENSION]; } }
        public ObservableCollection<MusicTrack> Tracks_TagsWithWrongSigns { get { return m_lists[TargetLists.LIST_WRONG_SIGNS_IN_TAGS]; } }
        public ObservableCollection<MusicTrack> Tracks_TagsWithWrongCovers { get { return m_lists[TargetLists.LIST_WRONG_COVERS_IN_TAGS]; } }
        public ObservableCollection<MusicTrack> Tracks_Unsupported { get { return m_lists[TargetLists.LIST_UNSUPPORTED]; } }
        public ObservableCollection<MusicTrack> Tracks_MissingFile { get { return m_lists[TargetLists.LIST_MISSING_FILE]; } }

        /// <summary>
        /// The base empties the list of files to analyse; the result lists are emptied here.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (KeyValuePair<TargetLists, ObservableCollection<MusicTrack>> list in m_lists)
                {
                    list.Value.Clear();
                }
            });
        }

        public override IWorker CreateWorker()
        {
            AnalyzeAudioFilesWorker worker = new AnalyzeAudioFilesWorker(this, CurrentWorkerAction);
            worker.UpdateAnalyzeProject += applyWorkerActions;
            return worker;
        }

        /// <summary>
        /// Called on the worker's thread; REMOVE actions carry an index (they come from the highest
        /// down), ADD actions the track.
        /// </summary>
        private void applyWorkerActions(List<AnalyzeAudioFilesWorker.UpdateResultAction> actions, bool bUpdateNow)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (AnalyzeAudioFilesWorker.UpdateResultAction action in actions)
                {
                    if (action.ListAction == ListActions.LIST_ACTION_REMOVE)
                    {
                        m_lists[action.TargetList].RemoveAt((int)action.Object);
                    }
                    else
                    {
                        m_lists[action.TargetList].Add((MusicTrack)action.Object);
                    }
                }
            });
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
