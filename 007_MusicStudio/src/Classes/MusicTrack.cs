/*
 * Models one editable audio track: tag text, several cover images keyed by picture type, source
 * and target file locations, conversion progress, tempo data and list selection state, all exposed
 * as properties that raise change notifications for WPF bindings. Many setters raise extra
 * notifications for derived properties, such as CurrentFormat, SupportedCoverTypes, the cover
 * display properties and TitleOrFilename, so views re-read values computed from shared fields.
 * Cover navigation walks the CoverArtWork.Types enumeration between NoType and ToBeDeleted,
 * skipping slots whose cover is missing or not IsOk. Setting SourceURI re-derives the format, the
 * supported cover types, the correct extension and tag support. Tempo changes reset the speed
 * factor until updateSpeedFactor recomputes it. DisposeInstance releases the owned URI and cover
 * state once.
 */
using System.Linq;
using Common;
using Peru;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Adds tag fields, covers and conversion state to TrackBase; the artist field read by
    /// DisplayArtist and the m_sourceURI field are inherited.
    /// </summary>
    public class MusicTrack : TrackBase
    {
        #region Member variables

        /// <summary>
        /// Tag text fields start as empty strings, so an unset tag reads back as "" instead of
        /// null.
        /// </summary>
        private string genre = "";
        private string year = "";
        private string albumArtist = "";
        private string comment = "";
        private string discnumber = "";
        private bool isCompilation;
        private string conductor = "";
        private string lyrics = "";
        private string originalArtist = "";
        private string originalAlbum = "";
        private string originalYear = "";
        private string originalLyricist = "";
        /// <summary>
        /// Tracks start checked; all three constructors also assign IsChecked so the notification
        /// fires.
        /// </summary>
        private bool _checked = true;
        private double progress;
        private string progressText = "";
        private bool converted;
        private long estimatedFileSize;

        private long fileSize;

        /// <summary>
        /// Holds at most one cover per picture type; the constructors create it and DisposeInstance
        /// sets it to null.
        /// </summary>
        private System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, TrackCoverArtWork> coverArts;
        /// <summary>
        /// Lower-cased extension of the source, or null when the source has none; the SourceURI
        /// setter recomputes it.
        /// </summary>
        private string m_sCorrectFileExtension;
        private bool m_bSupportsFileTags = false;

        private bool m_bIsPlayable = true;

        /// <summary>
        /// Two separate flags, one for membership in a multi-selection and one for being the single
        /// selected item.
        /// </summary>
        private bool m_bIsSelected;
        private bool m_bIsSingleSelected;
        private bool m_bIsLoadingBpm;
        /// <summary>
        /// Detected tempo; it is 0 while detection runs or after a negative value is replaced.
        /// </summary>
        private double m_fBpms;
        private double m_fRecommendedStartTime;
        private double m_fRecommendedEndTime = -1;
        /// <summary>
        /// Ratio of target tempo to detected tempo; 1 means play at the original speed.
        /// </summary>
        private double m_fSpeedFactor = 1;
        /// <summary>
        /// Picture type shown and edited through CurrentCover; navigation moves it between types
        /// that hold a usable cover.
        /// </summary>
        private MusicStudio.Interop.Classes.CoverArtWork.Types m_currentCoverType;
        /// <summary>
        /// Null until SupportedCoverTypes first builds it; reset whenever SourceURI changes,
        /// because the allowed types depend on the format.
        /// </summary>
        protected System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, string> m_supportedCoverTypes = null;
        private string m_sTargetFileName;
        /// <summary>
        /// The track owns this value and disposes it when it is replaced through the TempSourceURI
        /// setter.
        /// </summary>
        private Uri m_tempSourceURI;
        #endregion

        #region MyRegion

        /// <summary>
        /// The default constructor and the TrackBase overload set up an empty cover map with
        /// FrontCover as the current type.
        /// </summary>
        public MusicTrack() : base()
        {
            IsChecked = true;
            coverArts = new System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, TrackCoverArtWork>();
            m_currentCoverType = CoverArtWork.Types.FrontCover;
        }

        public MusicTrack(TrackBase baseTrack)
            : base(baseTrack)
        {
            IsChecked = true;
            coverArts = new System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, TrackCoverArtWork>();
            m_currentCoverType = CoverArtWork.Types.FrontCover;
        }

        /// <summary>
        /// Builds a copy of another track; the order of assignments matters because several setters
        /// below derive or reset other fields.
        /// </summary>
        public MusicTrack(MusicTrack track)
            : base(track)
        {
            coverArts = new System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, TrackCoverArtWork>();
            m_currentCoverType = CoverArtWork.Types.FrontCover;

            // The size fields use plain setters with no side effects, so their order does not
            // matter.
            EstimatedFileSize = track.EstimatedFileSize;
            FileSize = track.FileSize;

            // copy common metadata fields
            Album = track.Album;
            AlbumArtist = track.AlbumArtist;
            Comment = track.Comment;
            Genre = track.Genre;
            Year = track.Year;
            DiscNumber = track.DiscNumber;
            IsCompilation = track.IsCompilation;
            Conductor = track.Conductor;
            Lyrics = track.Lyrics;
            OriginalArtist = track.OriginalArtist;
            OriginalAlbum = track.OriginalAlbum;
            OriginalYear = track.OriginalYear;
            OriginalLyricist = track.OriginalLyricist;

            IsChecked = track.IsChecked;

            // Builds a new TrackCoverArtWork from each source cover instead of sharing the
            // source's instances, and adds them through Add, so FileTagsChanged is not touched
            // here.
            foreach (var item in track.CoverArts)
            {
                CoverArts.Add(item.Key, new TrackCoverArtWork(item.Value));
            }

            // Assigned after the covers are filled so the change notifications it raises see the
            // copied covers.
            CurrentCoverType = track.CurrentCoverType;

            Filename = track.Filename;
            SourceURI = track.SourceURI;
            TargetPath = track.TargetPath;
            TargetFilename = track.TargetFilename;
            TempSourceURI = track.TempSourceURI;
            Progress = track.Progress;
            ProgressText = track.ProgressText;
            Converted = track.Converted;
            // Overrides the extension that the SourceURI setter derived, keeping the source
            // track's value even if it had been changed.
            CorrectFileExtension = track.CorrectFileExtension;
            IsPlayable = track.IsPlayable;

            // The BeatsPerMinute setter clears the loading flag, so IsLoadingBeats is copied
            // afterwards; if the source was loading, that setter zeroes the tempo again.
            BeatsPerMinute = track.BeatsPerMinute;
            IsLoadingBeats = track.IsLoadingBeats;
            RecommendedStartTime = track.RecommendedStartTime;
            RecommendedEndTime = track.RecommendedEndTime;
            // Both tempo setters above reset SpeedFactor to 1, so the source's factor is copied
            // last; the setter is protected, which this class may call.
            SpeedFactor = track.SpeedFactor;

            IsSelected = track.IsSelected;
            IsSingleSelectedItem = track.IsSingleSelectedItem;

            // Placed after the SourceURI assignment, which nulls this field; placing it earlier
            // would make the copy rebuild the table on first read.
            m_supportedCoverTypes = track.SupportedCoverTypes; // this is OK, because the CoverTypes will never change after the object is instatiated

            // Copied last so that whatever earlier setters did to these flags, the copy ends with
            // the source track's values.
            FileTagsChanged = track.FileTagsChanged;
            Dirty = track.Dirty;
        }

        /// <summary>
        /// Runs the same disposal path when the track is collected without being disposed;
        /// DisposeInstance's flag keeps a second pass from repeating cleanup.
        /// </summary>
        ~MusicTrack()
        {
            Dispose();
        }
        #endregion

        #region Properties
        public long EstimatedFileSize
        {
            get
            {
                return estimatedFileSize;
            }
            set
            {
                estimatedFileSize = value;
                OnPropertyChanged("EstimatedFileSize");
            }
        }

        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        public string AlbumArtist
        {
            get
            {
                return albumArtist;
            }
            set
            {
                changeFileTagProperty(ref albumArtist, value, "AlbumArtist");
            }
        }

        /// <summary>
        /// Returns the first non-empty value among the track artist and the album artist, falling
        /// back to the localized "Unknown artist" text; for example an empty artist with album
        /// artist "Various" yields "Various".
        /// </summary>
        public string DisplayArtist
        {
            get
            {
                if (artist != null && artist.Length > 0)
                {
                    return artist;
                }

                if (albumArtist != null && albumArtist.Length > 0)
                {
                    return albumArtist;
                }

                return Lang._("MusicStudio.FilenameGenerator.UnknownArtist", "Unknown artist");
            }
        }

        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                changeFileTagProperty(ref comment, value, "Comment");
            }
        }

        public string Genre
        {
            get
            {
                return genre;
            }
            set
            {
                changeFileTagProperty(ref genre, value, "Genre");
            }
        }

        public string Year
        {
            get
            {
                return year;
            }
            set
            {
                changeFileTagProperty(ref year, value, "Year");
            }
        }

        public string DiscNumber
        {
            get
            {
                return discnumber;
            }
            set
            {
                changeFileTagProperty(ref discnumber, value, "DiscNumber");
            }
        }

        public bool IsCompilation
        {
            get
            {
                return isCompilation;
            }
            set
            {
                changeFileTagProperty(ref isCompilation, value, "IsCompilation");
            }
        }

        public string Conductor
        {
            get
            {
                return conductor;
            }
            set
            {
                changeFileTagProperty(ref conductor, value, "Conductor");
            }
        }

        public string Lyrics
        {
            get
            {
                return lyrics;
            }
            set
            {
                changeFileTagProperty(ref lyrics, value, "Lyrics");
            }
        }

        public string OriginalArtist
        {
            get
            {
                return originalArtist;
            }
            set
            {
                changeFileTagProperty(ref originalArtist, value, "OriginalArtist");
            }
        }
        public string OriginalAlbum
        {
            get
            {
                return originalAlbum;
            }
            set
            {
                changeFileTagProperty(ref originalAlbum, value, "OriginalAlbum");
            }
        }
        public string OriginalYear
        {
            get
            {
                return originalYear;
            }
            set
            {
                changeFileTagProperty(ref originalYear, value, "OriginalYear");
            }
        }
        public string OriginalLyricist
        {
            get
            {
                return originalLyricist;
            }
            set
            {
                changeFileTagProperty(ref originalLyricist, value, "OriginalLyricist");
            }
        }

        public bool IsChecked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Lazily builds and caches a map from picture type to display name. M4A and AAC sources
        /// get only NoType, FrontCover and Other; every other format, including an empty one, gets
        /// the full list. The cache lives until SourceURI is set again.
        /// </summary>
        public System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, string> SupportedCoverTypes
        {
            get
            {
                if (m_supportedCoverTypes == null)
                {
                    // CurrentFormat is upper-cased and has dots and spaces trimmed, so a source
                    // ending in ".m4a" compares equal to "M4A".
                    if (CurrentFormat == "M4A" || CurrentFormat == "AAC")
                    {
                        m_supportedCoverTypes = new System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, string>{
                            {CoverArtWork.Types.NoType, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.NoType)},
                            {CoverArtWork.Types.FrontCover, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.FrontCover)},
                            {CoverArtWork.Types.Other, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Other)},
                        };
                    }
                    else
                    {
                        m_supportedCoverTypes = new System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, string>{
                            {CoverArtWork.Types.NoType, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.NoType)},
                            {CoverArtWork.Types.FrontCover, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.FrontCover)},
                            {CoverArtWork.Types.FileIcon, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.FileIcon)},
                            {CoverArtWork.Types.Other, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Other)},
                            {CoverArtWork.Types.BackCover, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.BackCover)},
                            {CoverArtWork.Types.LeafletPage, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.LeafletPage)},
                            {CoverArtWork.Types.Media, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Media)},
                            {CoverArtWork.Types.LeadArtist, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.LeadArtist)},
                            {CoverArtWork.Types.Artist, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Artist)},
                            {CoverArtWork.Types.Conductor, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Conductor)},
                            {CoverArtWork.Types.Band, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Band)},
                            {CoverArtWork.Types.Composer, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Composer)},
                            {CoverArtWork.Types.Lyricist, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Lyricist)},
                            {CoverArtWork.Types.RecordingLocation, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.RecordingLocation)},
                            {CoverArtWork.Types.DuringRecording, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.DuringRecording)},
                            {CoverArtWork.Types.DuringPerformance, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.DuringPerformance)},
                            {CoverArtWork.Types.ScreenCapture, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.ScreenCapture)},
                            {CoverArtWork.Types.BrightColoredFish, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.BrightColoredFish)},
                            {CoverArtWork.Types.Illustration, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.Illustration)},
                            {CoverArtWork.Types.BandLogotype, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.BandLogotype)},
                            {CoverArtWork.Types.PublisherLogotype, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.PublisherLogotype)},
                            {CoverArtWork.Types.HeadCover, TrackCoverArtWork.GetCoverTypeDisplayName(CoverArtWork.Types.HeadCover)},
                        };
                    }
                }

                return m_supportedCoverTypes;
            }
        }

        public System.Collections.Generic.Dictionary<MusicStudio.Interop.Classes.CoverArtWork.Types, TrackCoverArtWork> CoverArts
        {
            get
            {
                return coverArts;
            }
        }

        /// <summary>
        /// Returns the cover stored for m_currentCoverType, or null when that slot is empty; the
        /// getter does not check IsOk.
        /// </summary>
        public TrackCoverArtWork CurrentCover
        {
            get
            {
                if (coverArts.ContainsKey(m_currentCoverType))
                {
                    return coverArts[m_currentCoverType];
                }

                return null;
            }
            // Stores into the current slot without checking CanSetCurrentCover, then refreshes the
            // cover display bindings and marks the tags as changed so they get written.
            set
            {
                coverArts[m_currentCoverType] = value;

                FireCurrentCoverChanged(false);

                FileTagsChanged = true;
            }
        }

        /// <summary>
        /// Falls back to an application resource image when there is no usable cover or the
        /// designer is running; NoType gets its own placeholder. DisplayCurrentCover below follows
        /// the same rule but returns the full-size image.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource DisplayCurrentCoverThumbnail
        {
            get
            {
                TrackCoverArtWork currentCover = CurrentCover;

                if (currentCover == null || !currentCover.IsOk || IsInDesignMode)
                {
                    if (m_currentCoverType == CoverArtWork.Types.NoType)
                    {
                        return System.Windows.Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage.NoType"] as System.Windows.Media.Imaging.BitmapSource; 
                    }

                    return System.Windows.Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"] as System.Windows.Media.Imaging.BitmapSource;
                }

                return currentCover.CoverImageThumbnail;
            }
        }

        public System.Windows.Media.Imaging.BitmapSource DisplayCurrentCover
        {
            get
            {
                TrackCoverArtWork currentCover = CurrentCover;

                if (currentCover == null || !currentCover.IsOk || IsInDesignMode)
                {
                    if (m_currentCoverType == CoverArtWork.Types.NoType)
                    {
                        return System.Windows.Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage.NoType"] as System.Windows.Media.Imaging.BitmapSource; 
                    }

                    return System.Windows.Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"] as System.Windows.Media.Imaging.BitmapSource;
                }

                return currentCover.CoverImage;
            }
        }

        public string CurrentCoverTypeDisplayName
        {
            get
            {
                return TrackCoverArtWork.GetCoverTypeDisplayName(m_currentCoverType);
            }
        }

        /// <summary>
        /// Assigning the same type again does nothing, so no notifications are raised.
        /// </summary>
        public CoverArtWork.Types CurrentCoverType
        {
            get
            {
                return m_currentCoverType;
            }
            set
            {
                if (m_currentCoverType != value)
                {
                    m_currentCoverType = value;

                    FireCurrentCoverChanged(true);
                }
            }
        }

        /// <summary>
        /// Pass true when the type changed: the name, the navigation and CanSetCurrentCover depend
        /// only on the type. The cover and delete-state notifications are always raised because the
        /// image in the slot may have changed.
        /// </summary>
        public void FireCurrentCoverChanged(bool bIncludingCoverTypeChanged)
        {
            if (bIncludingCoverTypeChanged)
            {
                OnPropertyChanged("CurrentCoverType");
                OnPropertyChanged("CurrentCoverTypeDisplayName");
                OnPropertyChanged("NextAvailableCoverType");
                OnPropertyChanged("PrevAvailableCoverType");
                OnPropertyChanged("HasNextCoverType");
                OnPropertyChanged("HasPreviousCoverType");
                OnPropertyChanged("CanSetCurrentCover");
            }

            OnPropertyChanged("CanDeleteCurrentCover");

            OnPropertyChanged("CurrentCover");
            OnPropertyChanged("DisplayCurrentCover"); // possibly NoTypeCover, not always get the cover of the "CurrentCover"
            OnPropertyChanged("DisplayCurrentCoverThumbnail"); // possibly NoTypeCover, not always get the cover of the "CurrentCover"
        }

        /// <summary>
        /// NoType and ToBeDeleted are not real slots a cover may be assigned to.
        /// </summary>
        public bool CanSetCurrentCover
        {
            get
            {
                return (m_currentCoverType != CoverArtWork.Types.NoType && m_currentCoverType != CoverArtWork.Types.ToBeDeleted);
            }
        }

        /// <summary>
        /// Deleting needs a real slot that already holds a cover whose IsOk is true.
        /// </summary>
        public bool CanDeleteCurrentCover
        {
            get
            {
                if (m_currentCoverType != CoverArtWork.Types.NoType && m_currentCoverType != CoverArtWork.Types.ToBeDeleted)
                {
                    TrackCoverArtWork currentCover = CurrentCover;

                    if (currentCover != null && currentCover.IsOk)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Both Has... properties use NoType as the "nothing found" result of the navigation
        /// properties below.
        /// </summary>
        public bool HasNextCoverType
        {
            get
            {
                return (NextAvailableCoverType != CoverArtWork.Types.NoType);
            }
        }

        public bool HasPreviousCoverType
        {
            get
            {
                return (PrevAvailableCoverType != CoverArtWork.Types.NoType);
            }
        }

        /// <summary>
        /// Finds the next type holding a usable cover, searching upward from the current type to
        /// just before ToBeDeleted and then wrapping around from the lowest value up to the current
        /// type. Returns NoType when nothing else qualifies.
        /// </summary>
        public CoverArtWork.Types NextAvailableCoverType
        {
            get
            {
                // With zero or one stored cover there is nothing to move to.
                if (coverArts.Count <= 1)
                {
                    return CoverArtWork.Types.NoType;
                }

                // Enumeration arithmetic steps through the types in declaration order; ToBeDeleted
                // marks the exclusive upper end of the range.
                for (CoverArtWork.Types eType = (m_currentCoverType + 1); eType < CoverArtWork.Types.ToBeDeleted; eType++)
                {
                    if (coverArts.ContainsKey(eType) && coverArts[eType].IsOk)
                    {
                        return eType;
                    }
                }

                // When the current type is NoType or below, the upward pass has already covered
                // every candidate, so no wrap is needed.
                if (m_currentCoverType <= CoverArtWork.Types.NoType)
                {
                    return CoverArtWork.Types.NoType;
                }

                // Wrap-around pass: for example, if the current cover is the highest type that has
                // one, the first loop finds nothing and this loop returns the lowest usable type
                // below it.
                for (CoverArtWork.Types eType = 0; eType < m_currentCoverType; eType++)
                {
                    if (coverArts.ContainsKey(eType) && coverArts[eType].IsOk)
                    {
                        return eType;
                    }
                }

                return CoverArtWork.Types.NoType;
            }
        }

        /// <summary>
        /// Mirror of NextAvailableCoverType: searches downward toward NoType (exclusive), then
        /// wraps from just below ToBeDeleted back down to the current type.
        /// </summary>
        public CoverArtWork.Types PrevAvailableCoverType
        {
            get
            {
                if (coverArts.Count <= 1)
                {
                    return CoverArtWork.Types.NoType;
                }

                // NoType is the exclusive lower bound, so it is never returned as a found cover.
                for (CoverArtWork.Types eType = (CurrentCoverType - 1); eType > CoverArtWork.Types.NoType; eType--)
                {
                    if (coverArts.ContainsKey(eType) && coverArts[eType].IsOk)
                    {
                        return eType;
                    }
                }

                // If the current type is the last one before ToBeDeleted, no higher types exist
                // for the wrap pass, so the search ends here.
                if ((CurrentCoverType + 1) >= CoverArtWork.Types.ToBeDeleted)
                {
                    return CoverArtWork.Types.NoType;
                }

                // Wrap pass from the top of the range down to just above the current type.
                for (CoverArtWork.Types eType = CoverArtWork.Types.ToBeDeleted - 1; eType > CurrentCoverType; eType--)
                {
                    if (coverArts.ContainsKey(eType) && coverArts[eType].IsOk)
                    {
                        return eType;
                    }
                }

                return CoverArtWork.Types.NoType;
            }
        }

        /// <summary>
        /// Prefers the FrontCover slot, returned even if it is not IsOk. Otherwise it takes
        /// whichever entry the dictionary enumerates first, but only when that cover is IsOk, else
        /// null.
        /// </summary>
        public TrackCoverArtWork FrontCover
        {
            get
            {
                if (coverArts.ContainsKey(CoverArtWork.Types.FrontCover))
                {
                    return coverArts[CoverArtWork.Types.FrontCover];
                }

                if (coverArts.Count > 0)
                {
                    System.Collections.Generic.KeyValuePair<CoverArtWork.Types, TrackCoverArtWork> firstItem = coverArts.FirstOrDefault();

                    if (firstItem.Value != null && firstItem.Value.IsOk)
                    {
                        return firstItem.Value;
                    }
                }

                return null;
            }
            // Writes the FrontCover slot directly whatever the current type is, then notifies the
            // front-cover bindings and marks the tags as changed; DisposeInstance also uses this
            // path.
            set
            {
                coverArts[CoverArtWork.Types.FrontCover] = value;

                FireFrontCoverChanged();

                FileTagsChanged = true;
            }
        }

        public void FireFrontCoverChanged()
        {
            OnPropertyChanged("FrontCover");
            OnPropertyChanged("FrontCoverArt");
            OnPropertyChanged("DisplayCoverArt");
        }

        /// <summary>
        /// Gives the front cover's thumbnail, or null in the designer or when FrontCover finds
        /// nothing; DisplayCoverArt turns that null into a placeholder.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource FrontCoverArt
        {
            get
            {
                if (IsInDesignMode || FrontCover == null)
                {
                    return null;
                }
                return FrontCover.CoverImageThumbnail;
            }
        }

        /// <summary>
        /// Substitutes a small placeholder image from the application resources when there is no
        /// front-cover thumbnail.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource DisplayCoverArt
        {
            get
            {
                System.Windows.Media.Imaging.BitmapSource source = FrontCoverArt;
                if (source == null)
                {
                    source = System.Windows.Application.Current.Resources["MusicStudio.Style.AudioTrackCoverImage.Small"] as System.Windows.Media.Imaging.BitmapSource;
                }
                return source;
            }
        }

        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// Upper-cased source extension without dots or spaces, for example ".flac" becomes "FLAC";
        /// an empty string when there is no source or it is empty.
        /// </summary>
        public string CurrentFormat
        {
            get
            {
                string sFormat = "";

                if (SourceURI != null && !SourceURI.IsEmpty)
                {
                    sFormat = SourceURI.FileExtension.Trim(new char[] { '.', ' ' });
                }

                return sFormat.ToUpper();
            }
        }
    
        /// <summary>
        /// Replacing the source disposes the previous stored value, stores the result of
        /// Utils.ClonePeruUri, and re-derives every value that depends on the source.
        /// </summary>
        public Uri SourceURI
        {
            get
            {
                return m_sourceURI;
            }
            set
            {
                if (m_sourceURI != null)
                {
                    m_sourceURI.Dispose();
                }
        	    
                m_sourceURI = Utils.ClonePeruUri(value);

                OnPropertyChanged("SourceURI");
                OnPropertyChanged("CurrentFormat");

                m_supportedCoverTypes = null; // supported cover types could have been changed now
                OnPropertyChanged("SupportedCoverTypes");

                // CorrectFileExtension is the lower-cased extension, or null when the source is
                // null or has no extension.
                if (m_sourceURI != null && m_sourceURI.HasFileExtension)
                {
                    CorrectFileExtension = m_sourceURI.FileExtension.ToLower();
                }
                else
                {
                    CorrectFileExtension = null;
                }

                // Tag support is asked of FileTag only for a non-empty source; otherwise tags are
                // treated as unsupported.
                if ((m_sourceURI != null) && (!m_sourceURI.IsEmpty))
                {
                    SupportsFileTags = MusicStudio.Interop.Classes.FileTag.AreSupported(m_sourceURI);
                }
                else
                {
                    SupportsFileTags = false;
                }
            }
        }

        public string TargetPath
        {
            get;
            set;
        }

        public string TargetFilename
        {
            get
            {
                return m_sTargetFileName;
            }
            set
            {
                m_sTargetFileName = value;

                OnPropertyChanged("TargetFilename");
            }
        }

        /// <summary>
        /// Same ownership rule as SourceURI: the old value is disposed before the new one is
        /// stored, but no change notification is raised.
        /// </summary>
        public Uri TempSourceURI
        {
            get
            {
                return m_tempSourceURI;
            }
            set
            {
                if (m_tempSourceURI != null)
                {
                    m_tempSourceURI.Dispose();
                }

                m_tempSourceURI = Utils.ClonePeruUri(value);
            }
        }

        public double Progress
        {
            get
            {
                return progress;
            }

            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string ProgressText
        {
            get
            {
                return progressText;
            }

            set
            {
                progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        public bool Converted
        {
            get
            {
                return converted;
            }

            set
            {
                converted = value;
                OnPropertyChanged("Converted");
            }
        }

        /// <summary>
        /// Joins TargetPath and TargetFilename with a separator only if the path does not already
        /// end in one, then turns every backslash into a forward slash; for example "C:\Music" plus
        /// "a.mp3" gives "C:/Music/a.mp3". TargetPath must be set before this is read.
        /// </summary>
        public string FullTargetFilename
        {
            get
            {
                string path = TargetPath;
                if (!path.EndsWith("/") && !path.EndsWith("\\"))
                    path += "\\";
                path += TargetFilename;
                // normalize directory delimiters
                path = path.Replace("\\", "/");
                return path;
            }
        }

        public string CorrectFileExtension
        {
            get
            {
                return m_sCorrectFileExtension;
            }
            set
            {
                m_sCorrectFileExtension = value;

                OnPropertyChanged("CorrectFileExtension");
            }
        }

        public bool IsPlayable
        {
            get
            {
                return m_bIsPlayable;
            }
            set
            {
                m_bIsPlayable = value;
                OnPropertyChanged("IsPlayable");
            }
        }

        public bool SupportsFileTags
        {
            get
            {
                return m_bSupportsFileTags;
            }
            set
            {
                m_bSupportsFileTags = value;
                OnPropertyChanged("SupportsFileTags");
            }
        }

        /// <summary>
        /// A newly detected tempo ends the loading state and resets SpeedFactor to 1, because any
        /// factor computed for the old tempo no longer applies.
        /// </summary>
        public double BeatsPerMinute
        {
            get
            {
                return m_fBpms;
            }
            set
            {
                m_fBpms = value;
                m_bIsLoadingBpm = false;

                OnPropertyChanged("BeatsPerMinute");
                OnPropertyChanged("IsLoadingBeats");

                SpeedFactor = 1;
            }
        }

        /// <summary>
        /// Starting a load, or any state where the stored tempo is negative, zeroes the tempo and
        /// resets the speed factor, so a running detection always shows 0.
        /// </summary>
        public bool IsLoadingBeats
        {
            get
            {
                return m_bIsLoadingBpm;
            }
            set
            {
                m_bIsLoadingBpm = value;
                OnPropertyChanged("IsLoadingBeats");

                if (m_bIsLoadingBpm || m_fBpms < 0)
                {
                    m_fBpms = 0;
                    OnPropertyChanged("BeatsPerMinute");

                    SpeedFactor = 1;
                }
            }
        }

        public double RecommendedStartTime
        {
            get
            {
                return m_fRecommendedStartTime;
            }

            set
            {
                m_fRecommendedStartTime = value;

                OnPropertyChanged("RecommendedStartTime");
            }
        }

        public double RecommendedEndTime
        {
            get
            {
                return m_fRecommendedEndTime;
            }

            set
            {
                m_fRecommendedEndTime = value;

                OnPropertyChanged("RecommendedEndTime");
            }
        }

        public double SpeedFactor
        {
            get
            {
                return m_fSpeedFactor;
            }

            // Changes smaller than 0.00001 are ignored so that repeated resets to 1 do not raise
            // notifications.
            protected set
            {
                if (Utils.IsDoubleEqual(m_fSpeedFactor, value, 0.00001))
                {
                    return;
                }

                m_fSpeedFactor = value;

                OnPropertyChanged("SpeedFactor");
            }
        }

        /// <summary>
        /// Sets the factor to target divided by detected tempo; for example a target of 120 on a
        /// 100 BPM track gives 1.2. With no tempo yet (0, or while loading) it falls back to 1 and
        /// avoids dividing by zero.
        /// </summary>
        public void updateSpeedFactor(double fTargetBpm)
        {
            if (m_fBpms <= 0)
            {
                SpeedFactor = 1;

                return;
            }

            SpeedFactor = fTargetBpm / m_fBpms;
        }

        /// <summary>
        /// Notifies only on a real change, and also raises DisplayCoverArt so cover bindings are
        /// re-read when the selection changes.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }

            set
            {
                if (value != m_bIsSelected)
                {
                    m_bIsSelected = value;

                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("DisplayCoverArt");
                }
            }
        }
 
        public bool IsSingleSelectedItem
        {
            get
            {
                return m_bIsSingleSelected;
            }

            set
            {
                if (value != m_bIsSingleSelected)
                {
                    m_bIsSingleSelected = value;

                    OnPropertyChanged("IsSingleSelectedItem");
                    OnPropertyChanged("DisplayCoverArt");
                }
            }
        }

        /// <summary>
        /// Produced by the FilenameGenerator token, so it follows the same title-or-filename rule
        /// used for generated file names.
        /// </summary>
        public string TitleOrFilename
        {
            get
            {
                return FilenameGenerator.ReplaceTrackValuesInFormatString(this, "%TITLE_OR_FILENAME%", false);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Whenever "Filename" or "Title" is raised, TitleOrFilename is raised too, because it is
        /// computed from them. The extra call goes to the base method, so this override does not
        /// recurse.
        /// </summary>
        protected override void OnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);

            if (!string.IsNullOrEmpty(name))
            {
                if (name == "Filename" || name == "Title")
                {
                    base.OnPropertyChanged("TitleOrFilename");
                }
            }
        }

        /**
         * Returns a reference to itself.
         *
         * Necessary for binding parts of the DataTemplate to an
         * object, like DataGridCheckBoxColum.BindingProperty
         */
        public MusicTrack ItSelf
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Raising ItSelf makes bindings that take the whole track through ItSelf re-evaluate.
        /// </summary>
        public void FireItSelfChanged()
        {
            OnPropertyChanged("ItSelf");
        }

        #region IDisposable
        /// <summary>
        /// Synchronized so concurrent disposal calls run one at a time; the m_bIsDisposed check
        /// makes repeated calls do nothing beyond setting the flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected override void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                // Marking the track unplayable first notifies bound views before its resources go
                // away.
                IsPlayable = false;

                // Goes through the FrontCover setter, which writes into coverArts, so it must run
                // before coverArts is set to null; after disposal the cover members must not be
                // used.
                FrontCover = null;

	        	// call Dispose for cleanup of member objects
                TempSourceURI = null;
                coverArts = null;

                base.DisposeInstance();
            }

            // Set outside the check so the flag is true after any call.
            m_bIsDisposed = true;
        }

        #endregion

        #endregion
    }
}
