/*
 * Holds constants, enums and delegate types that mirror the native library's values. Enum members
 * are passed to native calls as integers, so their numeric values, including explicit gaps and
 * negative entries, must match the native side. Reordering members changes what is sent.
 */
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    public class Types
    {
        public const int ADAV_APIVERSION = 11;

        public const int ADAV_NULL = 0;
        public const int ADAV_NOERROR = 0;

        public enum ADAVCheckDisc
        {
            NODISC = 0,
            HASDISC,
            TIMEOUT
        }

        /// <summary>
        /// Values are explicit and not contiguous, so members cannot be derived by counting.
        /// </summary>
        public enum ADAVUDFVersions
        {
		    ADAV_UDF_DEFAULT = 0,
		    ADAV_UDF_102 = 1,
		    ADAV_UDF_150 = 2,
		    ADAV_UDF_250 = 5,
		    ADAV_UDF_260 = 6
        }

        public enum Actions
        {
            NONE = 0,
            PROJECTPREPARE,
            PROJECTWRITE,
            PROJECTSIMULATEWRITE,
            PROJECTVERIFYWRITE,
            INPUTANALYSIS,
            PROJECTSTOREDISCIMAGE,
            PROJECTPREBUFFERING,
            PCMAUDIOSTREAMPREPARE,
            PCMAUDIOSTREAMOPEN,
            PROJECTCACHE
        }

        /// <summary>
        /// Native success results throughout the interop classes are compared against TRUE from
        /// this enum.
        /// </summary>
        public enum Bool
        {
            FALSE = 0,
            TRUE
        }

        public enum DriveSpeedUnits
        {
            XSPEED = 1,
            MAXKBPERSEC
        }

        public enum DriveSpeeds
        {
            AUTO = 0
        }

        /// <summary>
        /// DiscWriter.FinalizePolicy sends only YES (1) or NO (2), never AUTO (0).
        /// </summary>
        public enum Finalize
        {
            AUTO = 0,
            YES,
            NO
        }

        /// <summary>
        /// Members count up from NONE = 0, so CD_ROM is 1 and BD_RE is 14. LAST is an alias of
        /// BD_RE, not a separate value, and UNKNOWN sits below at -1.
        /// </summary>
        public enum MediumType
        {
            UNKNOWN = -1,
            NONE,
            CD_ROM, CD_R, CD_RW,
            DVD_ROM, DVD_RAM,
            DVD_DASH_R, DVD_DASH_RW,
            DVD_PLUS_R, DVD_PLUS_RW,
            DVD_PLUS_R_DL, DVD_DASH_R_DL,
            BD_ROM, BD_R, BD_RE,
            LAST = BD_RE
        }

        public enum WriteModes
        {
            ADAV_WRITEMODE_AUTO = -1,
            ADAV_WRITEMODE_DAO = 0,
            ADAV_WRITEMODE_TAO = 1
        }

        public enum OpenTray
        {
            NO = 0,
            YES = 1,
            AUTO = 2,
        }

        public enum Results
        {
            NOERROR = 0,
            INTERNAL = 1,
            UNSUPPORTEDAPIVERSION,
            OUTOFMEMORY,
            INVALIDPARAM,
            NOSUCHOBJECT,
            NOTFOUND,
            NOTSUPPORTED,
            ABORTED,
            ALREADYEXISTS,
            NOTAFILE,
            NOTAFOLDER,
            UNSUPPORTEDFORMAT,
            NOTPREPARED,
            INCOMPATIBLEFILEFORMAT,
            DEVICE,
            DEVICECANNOTWRITE,
            BUFFERUNDERRUN,
            NODISCINDRIVE,
            DISCNOTVIRTUAL,
            DISCNOTWRITABLE,
            DISCNOTERASABLE,
            DISCLOST,
            DISCCONTENTSINUSE,
            DISCEMPTY,
            DISCNOTEMPTY,
            NODATACOMPONENT,
            NOAUDIOCOMPONENT,
            NOVIDEOCOMPONENT,
            UNSUPPORTEDDISCTYPE,
            NODESTDISC,
            NOSOURCEDISC,
            NOTENOUGHSPACEONDESTDISC,
            PROJECTNOTWRITTEN,
            READINPUT,
            STREAMALREADYOPEN,
            STREAMNOTOPEN,
			INCOMPATIBLEFILESYSTEM,
			BROKENFILESYSTEM,
			DESTDISCLOST,
			SOURCEDISCLOST,
			INVALIDLICENSE
        }

        /// <summary>
        /// StdCall matches the imports, so native code can call it; DiscWriter passes an instance
        /// to ADAV_ProjectSetProgressCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int ProgressCallback(IntPtr context, IntPtr ADAVObject, int action, double progress);

        /// <summary>
        /// Managed form raised by DiscWriter: the raw action becomes an Actions value, and the
        /// returned bool is sent back as a Bool.
        /// </summary>
        public delegate bool ProgressCallbackHandler(Actions action, double progress);
    }
}
