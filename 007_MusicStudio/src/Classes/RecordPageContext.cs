/*
 * Backs the recording page, passing everything through to the current RecordProject: the selected
 * input device, the output file name, the track list and a text and stereo flag built from the
 * codec. SetProject swaps the project and then re-announces every bound property, so the view
 * re-reads them all at once. When no project is set, or the project is not a RecordProject, the
 * getters return null, empty or "---" values and the setters drop what they are given. In the
 * designer, fixed sample values stand in for project data so the page can be laid out.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    public class RecordPageContext : BaseBindingItem
    {
        #region Fields
        /// <summary>
        /// Only SetProject assigns this. The cast leaves it null for any project that is not a
        /// RecordProject, and every property then falls back to its empty value.
        /// </summary>
        private RecordProject m_project = null;
        #endregion Fields
        #region Lifecycle
        public RecordPageContext() : base()
        {
        }
        #endregion Lifecycle
        #region Public Methods
        /// <summary>
        /// The comparison is by reference, so passing the current project again raises no
        /// notifications. Any other value, including null, replaces the stored project and
        /// refreshes all bound properties.
        /// </summary>
        public void SetProject(IProject project)
        {
            if (project == m_project)
                return;
            m_project = project as RecordProject;
            UpdateAllProperties();
        }//SetProject

        /// <summary>
        /// Raises change notifications for the five bound properties so the view reads them again
        /// from the new project. A property left out of this list is not refreshed when the project
        /// changes.
        /// </summary>
        public void UpdateAllProperties()
        {
            OnPropertyChanged("SelectedDevice");
            OnPropertyChanged("CodecInfo");
            OnPropertyChanged("IsCodecStereo");
            OnPropertyChanged("Tracks");
            OnPropertyChanged("EnteredFileName");
        }//UpdateAllProperties

        public string CodecInfo
        {
            get
            {
                // The localized template holds a %CODEC_INFO% placeholder, which is replaced by
                // one of three texts. The codec's own description is joined with line breaks so
                // that each format detail sits on its own line under the label.
                string text = Ash_Lang2.Interop.Lang._("MusicStudio.RecordPage.Label.OutputFormat", "Output format:\n%CODEC_INFO%");
                if (BaseBindingItem.IsInDesignMode)
                {
                    text = text.Replace("%CODEC_INFO%", "MP3\n44100 Hz\n320 kBit/s");
                }
                else if (m_project == null || m_project.Codec == null)
                {
                    text = text.Replace("%CODEC_INFO%", @"---");
                }
                else
                {
                    text = text.Replace("%CODEC_INFO%", m_project.Codec.ToString("\n"));
                }
                return text;
            }
        }//CodecInfo

        public bool IsCodecStereo
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return true;
                if (m_project == null || m_project.Codec == null)
                    return false;
                // A single channel counts as mono, so only a Channels value of 2 or more reads as
                // stereo. With no project or no codec, the result is not stereo.
                return m_project.Codec.Channels > 1;
            }
        }//IsCodecStereo

        /// <summary>
        /// Looks the name up by reflection on the runtime type and raises the notification only
        /// when a public property with that name exists. An unknown name does nothing, and any
        /// exception from the lookup is ignored.
        /// </summary>
        public void TriggerUpdateForProperty(string sPropertyName)
        {
            try
            {
                PropertyInfo pi = this.GetType().GetProperty(sPropertyName);
                if (pi != null)
                    OnPropertyChanged(sPropertyName);
            }
            catch(Exception)
            {
            }
        }//TriggerUpdateForProperty

        public AudioRecordingDevice SelectedDevice
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return new AudioRecordingDevice("Device Name", Peru.Types.MediaAPI.DirectShow, Peru.Types.AudioDeviceState.Active);
                if (m_project == null)
                    return null;
                
                return m_project.AudioInDevice;
            }
            // Writes straight to the project's device and notifies only when the reference
            // differs. Without a project the value is dropped.
            set
            {
                if (m_project == null)
                    return;
                if (m_project.AudioInDevice == value)
                    return;
                m_project.AudioInDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }//SelectedDevice

        public string EnteredFileName
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return @"target-filename.ext";
                if (m_project == null)
                    return @"";
                if (m_project.Filename == null)
                    return @"";
                return m_project.Filename;
            }
            // Assigning a file name raises no notification. The getter maps a null file name to an
            // empty string, so the view never receives null here.
            set
            {
                if (m_project == null)
                    return;
                if (BaseBindingItem.IsInDesignMode)
                    return;

                m_project.Filename = value;
            }
        }//EnteredFileName

        /// <summary>
        /// Ignored when no project is set or the track is null. Otherwise the track is appended to
        /// the project's collection, the same one Tracks hands out, so the view sees the new row
        /// through the collection's own change events.
        /// </summary>
        public void AddTrack(MusicTrack track)
        {
            if (m_project == null)
                return;
            if (track == null)
                return;

            m_project.Tracks.Add(track);
        }//AddTrack

        public ObservableCollection<MusicTrack> Tracks
        {
            get
            {
                // Builds three fixed sample tracks anew on every read, for the designer only.
                if (BaseBindingItem.IsInDesignMode)
                {
                    ObservableCollection<MusicTrack> list = new ObservableCollection<MusicTrack>();

                    MusicTrack track = new MusicTrack();
                    track.Title = @"Track Title 1";
                    track.Album = @"Album 1";
                    track.AlbumArtist = @"AlbumArtist 1";
                    track.Artist = @"Artist 1";
                    track.Filename = @"Filename 1";
                    track.Year = @"1999";
                    track.FileSize = 123456789;
                    track.TrackNumber = @"23";
                    track.Genre = @"Genre 1";
                    track.IsChecked = true;
                    track.Length = 123.0;
                    list.Add(track);

                    track = new MusicTrack();
                    track.Title = @"Track Title 2";
                    track.Album = @"Album 2";
                    track.AlbumArtist = @"AlbumArtist 2";
                    track.Artist = @"Artist 2";
                    track.Filename = @"Filename 2";
                    track.Year = @"2013";
                    track.FileSize = 23456789;
                    track.TrackNumber = @"14";
                    track.Genre = @"Genre 2";
                    track.IsChecked = false;
                    track.Length = 234.0;
                    list.Add(track);

                    track = new MusicTrack();
                    track.Title = @"Track Title 3";
                    track.Album = @"Album 3";
                    track.AlbumArtist = @"AlbumArtist 3";
                    track.Artist = @"Artist 3";
                    track.Filename = @"Filename 3";
                    track.Year = @"1987";
                    track.FileSize = 34567890;
                    track.TrackNumber = @"06";
                    track.Genre = @"Genre 3";
                    track.IsChecked = false;
                    track.Length = 456.0;
                    list.Add(track);

                    return list;
                }

                // Hands out the project's live collection rather than a copy, so edits through it
                // change the project. Returns null when no project is set.
                if (m_project == null)
                    return null;
                return m_project.Tracks;
            }
        }//Tracks
        #endregion Public Methods

    }//RecordPageContext
}
