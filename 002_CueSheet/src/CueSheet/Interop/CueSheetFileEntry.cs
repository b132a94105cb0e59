using System;
using System.Runtime.InteropServices;
using Peru;

namespace CueSheet.Interop
{
	/// <summary>
	/// A entry/file for audio file in a cuesheet.
	/// </summary>
	public class CueSheetFileEntry : BaseObject
    {
		private const string DllName = "cuesheet_shared.dll";

        #region DLL Functions

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_create();

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_createFromUri(string uri);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_createWithPath(string sNativePath);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_addTrack(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheetFile_addTrackObject(IntPtr instance, IntPtr cueTrackInstance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheetFile_insertTrackObjectAt(IntPtr instance, Int32 nIndex, IntPtr cueTrackInstance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheetFile_getTrackCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_getTrack(IntPtr instance, int nIndex);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_getUri(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheetFile_setUri(IntPtr instance, string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_getDiscId(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheetFile_setDiscId(IntPtr instance, string sDiscId);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_getEAN(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheetFile_setEAN(IntPtr instance, string sEAN);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheetFile_getCdTextFile(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheetFile_setCdTextFile(IntPtr instance, string sCdTextFile);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the CueSheetFileEntry class with an empty file.
        /// </summary>
        public CueSheetFileEntry()
        : base(cuesheet_shared_CueSheetFile_create())
        {
        }

        /// <summary>
        /// Creates a new instance of the CueSheetFileEntry class and initializes it from the specified Uri.
        /// </summary>
        /// <param name="uri">
        /// The file to load into the instance.
        /// </param>
        public CueSheetFileEntry(Peru.Uri uri)
        : base(IntPtr.Zero)
        {
            if(uri == null || uri.IsEmpty || uri.IsFolder)
            {
                instance = cuesheet_shared_CueSheetFile_create();
                return;
            }
            instance = cuesheet_shared_CueSheetFile_createFromUri(uri.ToString());
        }

        /// <summary>
        /// Creates a new instance of the CueSheetFileEntry class and initializes it from the specified native path.
        /// </summary>
        /// <param name="sNativePath">
        /// The native path of the file to be added.
        /// </param>
        public CueSheetFileEntry(string sNativePath)
        : base(IntPtr.Zero)
        {
            if(sNativePath == null || sNativePath.Length < 1)
            {
                instance = cuesheet_shared_CueSheetFile_create();
                return;
            }
            instance = cuesheet_shared_CueSheetFile_createWithPath(sNativePath);
        }

        /// <summary>
        /// Creates a new instance of the CueSheetFileEntry class from an existing native
        /// C and C++ reference counted class.
        /// </summary>
        /// <param name="instance">
        /// A pointer to an instance of an existing reference counted object.
        /// </param>
        public CueSheetFileEntry(IntPtr instance)
        : base(instance)
        {
        }

        #endregion

        /// <summary>
        /// Adds a new track to the list of tracks in the file.
        /// </summary>
        /// <returns>
        /// Returns null of a new track could not be added to the file.
        /// </returns>
        public CueSheetTrack AddTrack()
        {
            IntPtr pValue = cuesheet_shared_CueSheetFile_addTrack(instance);
            if(pValue == IntPtr.Zero)
            {
                return null;
            }

            return new CueSheetTrack(pValue);
        }

        /// <summary>
        /// Adds a CueSheetTrack to the list of tracks in the file.
        /// </summary>
        /// <returns>
        /// Returns false of the track could not be added to the file.
        /// </returns>
        public bool AddTrack(CueSheetTrack track)
        {
            if(track == null)
            {
                return false;
            }

            if(cuesheet_shared_CueSheetFile_addTrackObject(instance, track.Instance) == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts a <see cref="CueSheetTrack"/> at the specified zero-based index in the file's track list.
        /// </summary>
        /// <param name="nIndex">
        /// The zero-based index position where the track should be inserted. If the index is invalid,
        /// the track will be appended to the end of the file's track collection.
        /// </param>
        /// <param name="track">
        /// The CueSheetTrack object to be inserted. Cannot be null.
        /// </param>
        /// <returns>
        /// True if the track was successfully inserted; false if the operation failed 
        /// or the track parameter was null.
        /// </returns>
        public bool InsertTrack(int nIndex, CueSheetTrack track)
        {
            if(track == null)
            {
                return false;
            }

            if(cuesheet_shared_CueSheetFile_insertTrackObjectAt(instance, nIndex, track.Instance) == 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Gets the number of tracks in the file.
        /// </summary>
        public int TrackCount
        {
            get
            {
                return cuesheet_shared_CueSheetFile_getTrackCount(instance);
            }
        }

        /// <summary>
        /// Gets the track at the specified in the file.
        /// </summary>
        /// <param name="index">
        /// The index of the track to retrieve.
        /// </param>
        /// <returns>
        /// Returns null if a track in the file is not found at the specified index.
        /// </returns>
        public CueSheetTrack GetTrack(int index)
        {
            IntPtr pValue = cuesheet_shared_CueSheetFile_getTrack(instance, index);
            if(pValue != IntPtr.Zero)
            {
                return new CueSheetTrack(pValue);
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the URI of the file on disk from which this instance of this class was loaded.
        /// NULL is a valid value. Physical location from where the file originates from.
        /// This is similar the CueSheet uri, but specific for the file which might have been 
        /// copied elsewhere than the original cuesheet file and source isn't necessarily what the
        /// path in the cuesheet-file tells.
        /// </summary>
        public Peru.Uri Uri
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheetFile_getUri(instance);
                if (pValue == IntPtr.Zero)
                {
                    return null;
                }
                string sValue=null;
                using(Peru.String sText = new Peru.String(pValue))
                {
                    sValue = sText.ToString();
                }
                if(sValue == null || sValue.Length < 1)
                {
                    return null;
                }
                return new Peru.Uri(sValue);
            }
            set
            {
                cuesheet_shared_CueSheetFile_setUri(instance, value == null ? null : value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the album ID for the CD from which the audio file was taken.
        /// Since FLAC files can contain only one CD, this value is applied to the entire file.
        /// The stucture of this ID is different for different CDs.
        /// </summary>
        public string DiscId
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheetFile_getDiscId(instance);
                if (pValue == IntPtr.Zero)
                {
                    return null;
                }

                using (Peru.String sValue = new Peru.String(pValue))
                {
                    return sValue.ToString();
                }
            }
            set 
            {
                cuesheet_shared_CueSheetFile_setDiscId(instance, value);
            }
        }

        /// <summary>
        /// Gets or sets the EAN-13 or UPC-A bar code for the CD from which the audio file was taken.
        /// (For example 724349433824).
        /// </summary>
        public string EAN
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheetFile_getEAN(instance);
                if (pValue == IntPtr.Zero)
                {
                    return null;
                }

                using (Peru.String sValue = new Peru.String(pValue))
                {
                    return sValue.ToString();
                }
            }
            set 
            {
                cuesheet_shared_CueSheetFile_setEAN(instance, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of an associated CD-TEXT file. This is a binary file with a
        /// specific format as used by CDRDAO tools.
        /// In the Cuesheet file it has the form CDTEXTFILE "(filename)"
        /// A value of null is allowed which indicates that no value has been assigned.
        /// Filename must not be longer than 8 characters + 3 characters extension (i.e.
        /// should be 8.3).
        /// </summary>
        public string CdTextFile
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheetFile_getCdTextFile(instance);
                if (pValue == IntPtr.Zero)
                {
                    return null;
                }

                using (Peru.String sValue = new Peru.String(pValue))
                {
                    return sValue.ToString();
                }
            }
            set 
            {
                cuesheet_shared_CueSheetFile_setCdTextFile(instance, value);
            }
        }
    }
}
