using System;
using System.Runtime.InteropServices;
using Peru;

namespace CueSheet.Interop
{
	/// <summary>
	/// A file in a cuesheet.
	/// </summary>
	public class CueSheetFile : BaseObject
    {
        public static string COMMON_FILE_EXTENSION = ".cue";

		private const string DllName = "cuesheet_shared.dll";

        #region DLL Functions

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr cuesheet_shared_createCueSheet();

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr cuesheet_shared_loadCueSheet(string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr cuesheet_shared_CueSheet_getUri(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr cuesheet_shared_CueSheet_addFile(IntPtr instance, string pFileUri);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr cuesheet_shared_CueSheet_addFileByNativePath(IntPtr instance, string pFileNativePath);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheet_addFileObject(IntPtr instance, IntPtr cueFileInstance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheet_insertFileObjectAt(IntPtr instance, Int32 nIndex, IntPtr cueFileInstance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheet_getFileCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr cuesheet_shared_CueSheet_getFile(IntPtr instance, int nIndex);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheet_getAlbum(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheet_setAlbum(IntPtr instance, string sAlbum);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheet_getAlbumArtist(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheet_setAlbumArtist(IntPtr instance, string sAlbumArtist);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr cuesheet_shared_CueSheet_getAlbumWriter(IntPtr instance);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 cuesheet_shared_CueSheet_setAlbumWriter(IntPtr instance, string sAlbumWriter);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheet_load(IntPtr instance, string uri, bool bConvertAdditionalIndexesToTracks);

        [DllImport(DllName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 cuesheet_shared_CueSheet_save(IntPtr instance, string uri, bool bConvertToRelativeFilePaths);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the CueSheetFile class with an empty file.
        /// </summary>
        public CueSheetFile()
        : base(cuesheet_shared_createCueSheet())
        {
        }

        /// <summary>
        /// Creates a new instance of the CueSheetFile class and initializes it from the specified Uri.
        /// </summary>
        /// <param name="uri">
        /// The file to load into the instance.
        /// </param>
        public CueSheetFile(Peru.Uri uri)
        : base(IntPtr.Zero)
        {
            if(uri == null || uri.IsEmpty || uri.IsFolder)
            {
                instance = cuesheet_shared_createCueSheet();
                return;
            }
            instance = cuesheet_shared_loadCueSheet(uri.ToString());
        }

        #endregion

        #region Properties

		/// <summary>
        /// Gets the URI of the file on disk from which this instance was loaded,
        /// otherwise null is returned.
        /// </summary>
        public Peru.Uri Uri
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheet_getUri(instance);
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
        }

        /// <summary>
        /// Sets a file with the specified Uri to be included in the cue sheet.
        /// </summary>
        /// <param name="uri">
        /// The Uri of the file to be added.
        /// </param>
        /// <returns>
        /// Returns null is no file was added to the cue sheet.
        /// </returns>
        public CueSheetFileEntry AddFile(Peru.Uri uri)
        {
            if(uri == null || uri.IsEmpty || uri.IsFolder)
            {
                return null;
            }

            IntPtr pValue = cuesheet_shared_CueSheet_addFile(instance, uri.ToString());
            if(pValue == IntPtr.Zero)
            {
                return null;
            }

            return new CueSheetFileEntry(pValue);
        }

        /// <summary>
        /// Sets a file at the specified native path to be included in the cue sheet.
        /// </summary>
        /// <param name="sNativeFilePath">
        /// The native path of the file to be added.
        /// </param>
        /// <returns>
        /// Returns null is no file was added to the cue sheet.
        /// </returns>
        public CueSheetFileEntry AddFile(string sNativeFilePath)
        {
            if(sNativeFilePath == null || sNativeFilePath.Length < 1)
            {
                return null;
            }

            IntPtr pValue = cuesheet_shared_CueSheet_addFileByNativePath(instance, sNativeFilePath);
            if(pValue == IntPtr.Zero)
            {
                return null;
            }

            return new CueSheetFileEntry(pValue);
        }

        /// <summary>
        /// Adds a CueSheetFileEntry instance to be included in the cue sheet.
        /// </summary>
        /// <param name="file">
        /// The file to be added.
        /// </param>
        /// <returns>
        /// Returns true if the file was added, otherwise false.
        /// </returns>
        public bool AddFile(CueSheetFileEntry file)
        {
            if(file == null)
            {
                return false;
            }

            if(cuesheet_shared_CueSheet_addFileObject(instance, file.Instance) == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts a <see cref="CueSheetFileEntry"/> file at the specified zero-based index in the cue sheet.
        /// </summary>
        /// <param name="nIndex">
        /// The zero-based index position where the file should be inserted. If the index is invalid, 
        /// the file will be appended to the end of the cue sheet's file collection.
        /// </param>
        /// <param name="file">
        /// The CueSheetFileEntry object representing the file to be inserted. Cannot be null.
        /// </param>
        /// <returns>
        /// True if the file was successfully inserted; false if the operation failed 
        /// or the file parameter was null.
        /// </returns>
        public bool InsertFile(int nIndex, CueSheetFileEntry file)
        {
            if(file == null)
            {
                return false;
            }

            if(cuesheet_shared_CueSheet_insertFileObjectAt(instance, nIndex, file.Instance) == 1)
            {
                return true;
            }
            return false;
        }

		/// <summary>
        /// Gets the number of files included in the cue sheet.
        /// </summary>
        public int FileCount
        {
            get
            {
                return cuesheet_shared_CueSheet_getFileCount(instance);
            }
        }

        /// <summary>
        /// Gets or sets the album title.
        /// </summary>
        public string Album
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheet_getAlbum(instance);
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
                cuesheet_shared_CueSheet_setAlbum(instance, value);
            }
        }

        /// <summary>
        /// Gets or sets the album artist(s).
        /// This is where the name of the artist or artists "contributing" to the album is put.
        /// If there are multiple artists limited by the character set they may be separated 
        /// by a slash ('/') or a semicolon (';').
        /// The string is limited to 80 characters.
        /// This is allowed to be an empty string.
        /// </summary>
        public string AlbumArtist
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheet_getAlbumArtist(instance);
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
                cuesheet_shared_CueSheet_setAlbumArtist(instance, value);
            }
        }

        /// <summary>
        /// Gets or sets the album writer(s).
        /// This is where the name of the writer or writers "contributing" to the album is put.
        /// If there are multiple writers limited by the character set they may be separated
        /// by a slash ('/') or a semicolon (';').
        /// The string is limited to 80 characters.
        /// This is allowed to be an empty string.
        /// </summary>
        public string AlbumWriter
        {
            get
            {
                IntPtr pValue = cuesheet_shared_CueSheet_getAlbumWriter(instance);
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
                cuesheet_shared_CueSheet_setAlbumWriter(instance, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the file at the specified index included in the cue sheet.
        /// </summary>
        /// <param name="index">
        /// The index of the file to retrieve.
        /// </param>
        /// <returns>
        /// Returns null if a file in the cue sheet is not found at the specified index.
        /// </returns>
        public CueSheetFileEntry GetFile(int index)
        {
            IntPtr pValue = cuesheet_shared_CueSheet_getFile(instance, index);
            if(pValue != IntPtr.Zero)
            {
                return new CueSheetFileEntry(pValue);
            }
            return null;
        }
        
        /// <summary>
        /// Loads the cue sheet from disk at the specified Uri.
        /// </summary>
        /// <returns>
        /// Returns false if the cue sheet could not be loaded.
        /// </returns>
        public bool Load(Peru.Uri uri, bool bConvertAdditionalIndexesToTracks)
        {
            if(uri == null || uri.IsEmpty || uri.IsFolder)
            {
                return false;
            }

            if(cuesheet_shared_CueSheet_load(instance, uri.ToString(), bConvertAdditionalIndexesToTracks) == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the cue sheet to disk at the specified Uri.
        /// </summary>
        /// <param name="uri">
        /// The file location to which the cue sheet will be saved.
        /// </param>
        /// <param name="bConvertToRelativeFilePaths">
        /// If this value set to true, then all well-formed local file paths will be
        /// converted to cue sheet-compliant relative paths.
        /// If this value is false, then paths can remain unchanged.
        /// </param>
        /// <returns>
        /// Returns false if the cue sheet could not be saved.
        /// </returns>
        public bool Save(Peru.Uri uri, bool bConvertToRelativeFilePaths)
        {
            if(uri == null || uri.IsEmpty || uri.IsFolder)
            {
                return false;
            }

            if(cuesheet_shared_CueSheet_save(instance, uri.ToString(), bConvertToRelativeFilePaths) == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
