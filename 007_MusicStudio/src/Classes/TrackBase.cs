/*
 * Holds a track's tag texts, its length and the time range within its source, and owns the source
 * location object. Tag setters go through changeFileTagProperty, which notifies bound views and
 * sets FileTagsChanged only when a value really changes. Length and the source times always notify
 * and leave that flag alone. Disposal releases the source URI once, under a lock on the instance.
 */
using System;
using System.Runtime.CompilerServices;

namespace MusicStudio.Classes
{
    public class TrackBase : BaseBindingItem, IDisposable
    {

        #region Fields
        /// <summary>
        /// Tag strings start empty rather than null. Because changeFileTagProperty treats null and
        /// empty as equal, switching between the two marks nothing as changed.
        /// </summary>
        protected string trackNumber = @"";
        protected string title = @"";
        protected string artist = @"";
        protected string album = @"";
        protected string composer = @"";
        protected string lyricist = @"";
        protected double length = 0.0;
        /// <summary>
        /// Owned by this track: the setter disposes the previous object before storing a new one,
        /// and DisposeInstance releases it.
        /// </summary>
        protected Peru.Uri m_sourceURI = null;
        protected double m_fSourceStartTime = 0.0;
        protected double m_fSourceDuration = -1.0;
        protected bool m_bIsDisposed = false;
        #endregion Fields

        #region Lifecycle
        public TrackBase()
            : base()
        {
            Dirty = false;
            FileTagsChanged = false;
        }//TrackBase

        /// <summary>
        /// Copies the tags, the length, a cloned source URI and both change flags from the given
        /// track. A null argument leaves every field at its default value.
        /// </summary>
        public TrackBase(TrackBase baseTrack)
            : base()
        {
            if (baseTrack == null)
                return;

            this.title = baseTrack.Title;
            this.artist = baseTrack.Artist;
            this.album = baseTrack.Album;
            this.composer = baseTrack.Composer;
            this.lyricist = baseTrack.Lyricist;
            this.length = baseTrack.Length;
            this.m_sourceURI = Utils.ClonePeruUri(baseTrack.SourceURI);
            this.trackNumber = baseTrack.TrackNumber;
            this.Dirty = baseTrack.Dirty;
            this.FileTagsChanged = baseTrack.FileTagsChanged;
        }//TrackBase
        #endregion Lifecycle

        #region Properties
        public string TrackNumber
        {
            get { return trackNumber; }
            set { changeFileTagProperty(ref trackNumber, value, "TrackNumber"); }
        }//TrackNumber

        /// <summary>
        /// Pads the number to at least two digits: 7 gives "07", 12 gives "12", and any negative
        /// number gives "00". It goes through the TrackNumber setter, so a different value sets
        /// FileTagsChanged.
        /// </summary>
        public void SetTrackNumber(int nTrackNumber)
        {
            if (nTrackNumber < 0)
            {
                TrackNumber = "00";
                return;
            }
            else if (nTrackNumber < 10)
            {
                TrackNumber = "0" + nTrackNumber.ToString();
            }
            else
            {
                TrackNumber = nTrackNumber.ToString();
            }
        }//SetTrackNumber

        public string Title
        {
            get { return title; }
            set { changeFileTagProperty(ref title, value, "Title"); }
        }//Title

        public string Artist
        {
            get { return artist; }
            set { changeFileTagProperty(ref artist, value, "Artist"); }
        }//Artist

        public string Album
        {
            get { return album; }
            set { changeFileTagProperty(ref album, value, "Album"); }
        }//Album

        public string Composer
        {
            get { return composer; }
            set { changeFileTagProperty(ref composer, value, "Composer"); }
        }//Composer

        public string Lyricist
        {
            get { return lyricist; }
            set { changeFileTagProperty(ref lyricist, value, "Lyricist"); }
        }//Lyricist

        public double Length
        {
            get { return length; }
            // Unlike the tag properties, this always notifies and never touches FileTagsChanged.
            set
            {
                length = value;
                OnPropertyChanged("Length");
            }
        }//Length

        public Peru.Uri SourceURI
        {
            get { return m_sourceURI; }
            // Disposes the current object and then stores the result of Utils.ClonePeruUri(value)
            // rather than value itself. Raises no change notification.
            set
            {
                if (m_sourceURI != null)
                    m_sourceURI.Dispose();
                m_sourceURI = Utils.ClonePeruUri(value);
            }
        }//SourceURI

        public double SourceStartTime
        {
            get { return m_fSourceStartTime; }
            set
            {
                m_fSourceStartTime = value;
                OnPropertyChanged("SourceStartTime");
            }
        }//SourceStartTime

        public double SourceDuration
        {
            get { return m_fSourceDuration; }
            set
            {
                m_fSourceDuration = value;
                OnPropertyChanged("SourceDuration");
            }
        }//SourceDuration

        /// <summary>
        /// Every changeFileTagProperty overload sets this when a value really changes. In this
        /// class only the constructors set it to false, so clearing it after tags are written is
        /// left to the caller.
        /// </summary>
        public bool FileTagsChanged
        {
            get;
            set;
        }//FileTagsChanged
        #endregion Properties

        #region Private Methods
        /// <summary>
        /// Returns early when both the old and new values are null or empty, or when they are equal
        /// by string value. For example, changing Title from null to "" does nothing, while
        /// changing it from "A" to "B" notifies Title and sets the flag.
        /// </summary>
        protected virtual void changeFileTagProperty(ref string member, string newValue, string propertyName)
        {
            if (((String.IsNullOrEmpty(member)) && (String.IsNullOrEmpty(newValue)))
                || (member == newValue))
                return;

            member = newValue;
            OnPropertyChanged(propertyName);
            FileTagsChanged = true;
        }//changeFileTagProperty

        protected virtual void changeFileTagProperty(ref bool member, bool newValue, string propertyName)
        {
            if (member == newValue)
                return;

            member = newValue;
            OnPropertyChanged(propertyName);
            FileTagsChanged = true;
        }//changeFileTagProperty

        /// <summary>
        /// With T constrained to class, == compares references. A separate object with equal
        /// content therefore still counts as a change and sets the flag.
        /// </summary>
        protected virtual void changeFileTagProperty<T>(ref T member, T newValue, string propertyName) where T : class
        {
            if (((member == null) && (newValue == null))
                || (member == newValue))
                return;

            member = newValue;
            OnPropertyChanged(propertyName);
            FileTagsChanged = true;
        }//changeFileTagProperty

        /// <summary>
        /// Synchronized on the instance, so concurrent calls run one after another. The URI is
        /// released only on the first call; later calls just set the flag again.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                SourceURI = null;
            }

            m_bIsDisposed = true;
        }//DisposeInstance
        #endregion Private Methods

        #region IDisposable Members
        /// <summary>
        /// Suppresses finalization after releasing the URI. No finalizer is declared in this class.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize(this);
        }//Dispose

        #endregion

    }//TrackBase
}
