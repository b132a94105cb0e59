/*
 * Wraps the native adav2.dll library for managed callers through P/Invoke. The static ADAV class
 * holds one shared native instance. Callers initialize it, call UpdateDrives before DriveCount or
 * GetDrive, and call Deinit to release it and reset drive enumeration. Disc and its DataDisc and
 * AudioCDDisc subclasses read properties of a native disc handle, while the two project classes
 * create native projects and wrap their virtual disc. Native calls report failure through return
 * codes, ADAVException turns the library's last error into a managed exception, and DiscEraser
 * forwards native progress callbacks to a managed event.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Adav;
namespace Adav
{
	/// <summary>
	/// Holds module, version and registry identity strings as public mutable static fields, so any
	/// code can overwrite them at run time.
	/// </summary>
	internal static class Codeman
	{
		public static string ProductNumber = "0";
		public static string ObjectName = "Adav2.Interop";
		public static string ModuleName = "Adav";
		public static string VersionShort = "0.0.0";
		public static string VersionLong = "0.0.0.0 (0)";
		public static string UpdateVersionShort = "0.0.0";
		public static string DisplayVersionShort = "0.0.0";
		public static string DisplayVersionLong = "0.0.0.0 (0)";
		public static string WindowsRegistryKey = "Software\\\\";
		public static string WindowsRegistryKeyNoSoftware = "\\";
		public static string ApplicationName = "";
		public static string ApplicationNameNoSpace = "";
		public static string ApplicationCompany = "";
		public static string ApplicationCopyright = "";
	}
}
namespace Adav2.Interop
{
	public static class ADAV
	{
		/// <summary>
		/// Marshaled to DriveChangedCallback as a 32-bit unsigned value; the members take the
		/// default values 0 through 4 in declared order, so reordering them changes which number
		/// each name stands for.
		/// </summary>
		public enum DriveChangeStatus
		{
			DriveChangeStatus_UNKNOWN,
			DriveChangeStatus_WAITING_FOR_DRIVE,
			DriveChangeStatus_FAILED,
			DriveChangeStatus_ADDED,
			DriveChangeStatus_REMOVED
		}
		/// <summary>
		/// StdCall delegate the native library calls back through; the drive arrives as a raw
		/// pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void DriveChangedCallback(IntPtr pDrive, [MarshalAs(UnmanagedType.U4)] DriveChangeStatus status);
		/// <summary>
		/// The one shared native instance; IntPtr.Zero means not initialized, which most members
		/// below check before calling into the library.
		/// </summary>
		private static IntPtr adav_instance = IntPtr.Zero;
		/// <summary>
		/// Set by both Init overloads; Deinit calls Release only when it is true.
		/// </summary>
		private static bool ownsInstance;
		/// <summary>
		/// Guards UpdateDrives so native enumeration runs once per initialization; Deinit clears
		/// it.
		/// </summary>
		private static bool drivesEnumerated;
		/// <summary>
		/// Keeps the registered delegate reachable so the garbage collector cannot collect it while
		/// native code may still call it, and lets SetDriveChangedCallback skip a repeat
		/// registration.
		/// </summary>
		private static DriveChangedCallback m_driveChangedCallback;
		[DllImport("adav2.dll", EntryPoint = "ADAV_Initialize", ExactSpelling = true)]
		private static extern IntPtr ADAV_Initialize(int apiVersion, int extendedSearch);
		[DllImport("adav2.dll", EntryPoint = "ADAV_GetLastError", ExactSpelling = true)]
		private static extern int ADAV_GetLastError();
		[DllImport("adav2.dll", EntryPoint = "ADAV_GetErrorMessageW", ExactSpelling = true)]
		private static extern IntPtr ADAV_GetErrorMessageW(int errorCode);
		[DllImport("adav2.dll", EntryPoint = "ADAV_HasLastError", ExactSpelling = true)]
		private static extern int ADAV_HasLastError();
		[DllImport("adav2.dll", EntryPoint = "ADAV_GetLogTextW", ExactSpelling = true)]
		private static extern IntPtr ADAV_GetLogTextW(IntPtr instance);
		[DllImport("adav2.dll", EntryPoint = "ADAV_GetSystemInfoTextW", ExactSpelling = true)]
		private static extern IntPtr ADAV_GetSystemInfoTextW(IntPtr instance);
		[DllImport("adav2.dll", EntryPoint = "ADAV_EnumerateDrives", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_EnumerateDrives(IntPtr adavObject);
		[DllImport("adav2.dll", EntryPoint = "ADAV_GetDriveCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_GetDriveCount(IntPtr adavObject);
		[DllImport("adav2.dll", EntryPoint = "ADAV_OpenDrive", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_OpenDrive(IntPtr adavObject, int index);
		[DllImport("adav2.dll", EntryPoint = "ADAV_SetDriveUpdateCallback", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_SetDriveUpdateCallback(IntPtr adavObject, [MarshalAs(UnmanagedType.FunctionPtr)] DriveChangedCallback callback);
		[DllImport("adav2.dll", EntryPoint = "ADAV_AddRef", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern void ADAV_AddRef(IntPtr instance);
		[DllImport("adav2.dll", EntryPoint = "ADAV_Release", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern void ADAV_Release(IntPtr instance);
		public static bool IsInitialized => adav_instance != IntPtr.Zero;
		/// <summary>
		/// Adopts an existing native instance and takes a reference with AddRef, which Deinit later
		/// balances with Release. If an instance is already held the call is ignored, so a zero
		/// pointer throws only when nothing was initialized.
		/// </summary>
		public static void Init(IntPtr adav)
		{
			if (adav_instance == IntPtr.Zero)
			{
				if (adav == IntPtr.Zero)
				{
					throw new Exception("adav pointer is zero!");
				}
				ownsInstance = true;
				adav_instance = adav;
				ADAV_AddRef(adav_instance);
			}
		}
		/// <summary>
		/// Creates a new native instance with the API version from Types, passing extendedSearch as
		/// 1 or 0. When an instance is already held this is a no-op, even if extendedSearch differs
		/// from the first call.
		/// </summary>
		public static void Init(bool extendedSearch)
		{
			if (adav_instance != IntPtr.Zero)
			{
				return;
			}
			adav_instance = ADAV_Initialize(Types.ADAV_APIVERSION, extendedSearch ? 1 : 0);
			if (adav_instance == IntPtr.Zero)
			{
				throw new Exception("Could not create ADAV Object");
			}
			ownsInstance = true;
		}
		public static void Deinit()
		{
			if (adav_instance != IntPtr.Zero)
			{
				// Unregisters the drive callback while the instance is still valid, since
				// SetDriveChangedCallback returns false once adav_instance is zero.
				SetDriveChangedCallback(null);
				if (ownsInstance)
				{
					ADAV_Release(adav_instance);
				}
				adav_instance = IntPtr.Zero;
				// Clearing this makes the next session enumerate drives again.
				drivesEnumerated = false;
			}
		}
		/// <summary>
		/// Throws when no instance is held; both project constructors read this to create their
		/// native project, so they fail here before Init.
		/// </summary>
		public static IntPtr ADAVObject
		{
			get
			{
				if (adav_instance == IntPtr.Zero)
				{
					throw new Exception("License Key is missing");
				}
				return adav_instance;
			}
		}
		/// <summary>
		/// Enumerates once per initialization; later calls are no-ops. A native result other than 1
		/// throws with the last error and leaves drivesEnumerated false, so a later call retries.
		/// </summary>
		public static void UpdateDrives()
		{
			if (!drivesEnumerated)
			{
				if (adav_instance == IntPtr.Zero)
				{
					throw new Exception("Not initialized");
				}
				if (ADAV_EnumerateDrives(adav_instance) != 1)
				{
					throw new ADAVException();
				}
				drivesEnumerated = true;
			}
		}
		/// <summary>
		/// Requires both Init and UpdateDrives, each failing with its own plain Exception message.
		/// </summary>
		public static int DriveCount
		{
			get
			{
				if (adav_instance == IntPtr.Zero)
				{
					throw new Exception("Not initialized");
				}
				if (!drivesEnumerated)
				{
					throw new Exception("Drives not initialized");
				}
				return ADAV_GetDriveCount(adav_instance);
			}
		}
		/// <summary>
		/// Opens the drive at nIndex, wraps it in a Drive, then releases the handle this method got
		/// from ADAV_OpenDrive. A zero handle throws with the library's last error.
		/// </summary>
		public static Drive GetDrive(int nIndex)
		{
			if (adav_instance == IntPtr.Zero)
			{
				throw new Exception("Not initialized");
			}
			if (!drivesEnumerated)
			{
				throw new Exception("Drives not initialized");
			}
			IntPtr adavDrive = ADAV_OpenDrive(adav_instance, nIndex);
			if (adavDrive == IntPtr.Zero)
			{
				throw new ADAVException();
			}
			Drive result = new Drive(adavDrive);
			ADAV_Release(adavDrive);
			return result;
		}
		public static int LastError => ADAV_GetLastError();
		/// <summary>
		/// Looks up text for the current last error; when the library has no message for the code
		/// it returns a fallback naming it, such as "Error code (42) is invalid".
		/// </summary>
		public static string ErrorMessage
		{
			get
			{
				IntPtr pMessage = ADAV_GetErrorMessageW(LastError);
				if (pMessage != IntPtr.Zero)
				{
					return Utils.GetStringFromIntPtr(pMessage);
				}
				return $"Error code ({LastError}) is invalid";
			}
		}
		public static bool HasLastError => ADAV_HasLastError() == 1;
		/// <summary>
		/// A null pointer from the library yields the fixed text below rather than null;
		/// SystemInfoText works the same way.
		/// </summary>
		public static string LogText
		{
			get
			{
				IntPtr pLogText = ADAV_GetLogTextW(adav_instance);
				if (pLogText != IntPtr.Zero)
				{
					return Utils.GetStringFromIntPtr(pLogText);
				}
				return "Could not get log text";
			}
		}
		public static string SystemInfoText
		{
			get
			{
				IntPtr pSystemInfoText = ADAV_GetSystemInfoTextW(adav_instance);
				if (pSystemInfoText != IntPtr.Zero)
				{
					return Utils.GetStringFromIntPtr(pSystemInfoText);
				}
				return "Could not get system info text log";
			}
		}
		/// <summary>
		/// Returns false when not initialized or when the native call does not return 1; the stored
		/// delegate changes only after native success, so a failed call keeps the previous
		/// registration. Passing the delegate already stored, including null when none is set,
		/// returns true without a native call.
		/// </summary>
		public static bool SetDriveChangedCallback(DriveChangedCallback callback)
		{
			if (adav_instance == IntPtr.Zero)
			{
				return false;
			}
			if (m_driveChangedCallback == callback)
			{
				return true;
			}
			if (ADAV_SetDriveUpdateCallback(adav_instance, callback) == 1)
			{
				m_driveChangedCallback = callback;
				return true;
			}
			return false;
		}
	}
	public class ADAVException : Exception
	{
		private Types.Results errorCode;
		public Types.Results ErrorCode => errorCode;
		/// <summary>
		/// Reads the library's last error at construction for both the message and ErrorCode, so
		/// create it directly after the failing native call, before another call can change that
		/// error.
		/// </summary>
		public ADAVException()
			: base($"{ADAV.ErrorMessage} ({ADAV.LastError})")
		{
			errorCode = (Types.Results)ADAV.LastError;
		}
	}
	/// <summary>
	/// Reference-counted wrapper around a native handle: an owning wrapper adds a reference on
	/// construction and drops it on Dispose or finalization, while a non-owning one never touches
	/// the count.
	/// </summary>
	public class ADAVObject : IDisposable
	{
		private bool ownsInstance;
		private IntPtr instance = IntPtr.Zero;
		[DllImport("adav2.dll", EntryPoint = "ADAV_AddRef", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern void ADAV_AddRef(IntPtr instance);
		[DllImport("adav2.dll", EntryPoint = "ADAV_Release", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern void ADAV_Release(IntPtr instance);
		public ADAVObject(IntPtr instance, bool ownsInstance)
		{
			this.ownsInstance = ownsInstance;
			this.instance = instance;
			if (ownsInstance)
			{
				ADAV_AddRef(instance);
			}
		}
		/// <summary>
		/// Finalization releases only owned handles; Dispose suppresses this finalizer so the
		/// release is not repeated.
		/// </summary>
		~ADAVObject()
		{
			if (ownsInstance)
			{
				Dispose();
			}
		}
		/// <summary>
		/// Synchronized locks on this object, and zeroing instance afterwards makes a repeated call
		/// skip Release.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			if (instance != IntPtr.Zero && ownsInstance)
			{
				ADAV_Release(instance);
			}
			instance = IntPtr.Zero;
		}
		public void Dispose()
		{
			DisposeInstance();
			GC.SuppressFinalize(this);
		}
	}
	public class AudioCDDisc : Disc
	{
		/// <summary>
		/// Cast to int for the native metadata call, so TITLE is 0 through MESSAGE 5 in declared
		/// order.
		/// </summary>
		public enum MetaDataFields
		{
			TITLE,
			PERFORMER,
			SONGWRITER,
			COMPOSER,
			ARRANGER,
			MESSAGE
		}
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscAudioGetSegmentMetaDataStringW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscAudioGetSegmentMetaDataStringW(IntPtr adavDisc, int segment, int audioMetaDataField);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscAudioGetSegmentCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscAudioGetSegmentCount(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackStartBlocks", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetTrackStartBlocks(IntPtr adavDisc, int index);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackLengthBlocks", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetTrackLengthBlocks(IntPtr adavDisc, int index);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackPregap", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetTrackPregap(IntPtr adavDisc, int index);
		public AudioCDDisc(IntPtr adavDisc, Peru.Uri uri)
			: base(adavDisc, uri)
		{
		}
		public string Title => "Wurstwasser";
		public int TrackCount => ADAV_DiscAudioGetSegmentCount(adavDisc);
		/// <summary>
		/// Divides the block count by 75.0 and truncates: 374 blocks give 4.98, returned as 4.
		/// </summary>
		public int GetLengthSeconds(int index)
		{
			return (int)(GetLengthBlocks(index) / 75.0);
		}
		public long GetStartBlock(int index)
		{
			return ADAV_DiscGetTrackStartBlocks(adavDisc, index);
		}
		public long GetLengthBlocks(int index)
		{
			return ADAV_DiscGetTrackLengthBlocks(adavDisc, index);
		}
		public long GetPregap(int index)
		{
			return ADAV_DiscGetTrackPregap(adavDisc, index);
		}
		/// <summary>
		/// Uses null as the fallback, so a field the string helper returns as null comes back as
		/// null, unlike the overload below.
		/// </summary>
		public string GetMetaData(int track, MetaDataFields metaDataField)
		{
			return getMetaData(track, metaDataField, null);
		}
		/// <summary>
		/// Makes six native lookups, one per field, substituting an empty string for any field the
		/// helper returns as null.
		/// </summary>
		public AudioCDTrackMetaData GetMetaData(int track)
		{
			string title = getMetaData(track, MetaDataFields.TITLE, "");
			string performer = getMetaData(track, MetaDataFields.PERFORMER, "");
			string songwriter = getMetaData(track, MetaDataFields.SONGWRITER, "");
			string composer = getMetaData(track, MetaDataFields.COMPOSER, "");
			string arranger = getMetaData(track, MetaDataFields.ARRANGER, "");
			string message = getMetaData(track, MetaDataFields.MESSAGE, "");
			return new AudioCDTrackMetaData(title, performer, songwriter, composer, arranger, message);
		}
		/// <summary>
		/// The ?? applies to the helper's result, so defaultValue is used only when that result is
		/// null.
		/// </summary>
		private string getMetaData(int track, MetaDataFields metaDataField, string defaultValue)
		{
			return Utils.GetStringFromIntPtr(ADAV_DiscAudioGetSegmentMetaDataStringW(adavDisc, track, (int)metaDataField)) ?? defaultValue;
		}
	}
	public class AudioCDDiscProject : ProjectBase
	{
		protected AudioCDDisc audioCDDisc = null;
		/// <summary>
		/// Next insert position; it advances only after a successful insert, so a failed track
		/// leaves no gap: after two tracks the third goes in at 2.
		/// </summary>
		protected int index = 0;
		[DllImport("adav2.dll", EntryPoint = "ADAV_CreateAudioCDProject", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_CreateAudioCDProject(IntPtr adavObject);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscAudioInsertSegmentW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscAudioInsertSegmentW(IntPtr adavDisc, [MarshalAs(UnmanagedType.LPWStr)] string uri, int index);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscAudioInsertSegmentW_withPause", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscAudioInsertSegmentW_withPause(IntPtr adavDisc, [MarshalAs(UnmanagedType.LPWStr)] string uri, int index, double fPauseSeconds);
		/// <summary>
		/// The base argument reads ADAV.ADAVObject first, so this throws before any native project
		/// is created when ADAV is not initialized.
		/// </summary>
		public AudioCDDiscProject()
			: base(ADAV_CreateAudioCDProject(ADAV.ADAVObject))
		{
			IntPtr adavDisc = ADAV_ProjectGetVirtualDisc(base.ADAVProjectObject);
			audioCDDisc = new AudioCDDisc(adavDisc, new Peru.Uri("adavppvirtualdiscaudiocd://"));
		}
		/// <summary>
		/// The Uri's ToString text goes to the library as a wide string; a native result other than
		/// 1 throws and index stays unchanged.
		/// </summary>
		public void AddTrackFromFile(Uri uri)
		{
			if (ADAV_DiscAudioInsertSegmentW(audioCDDisc.ADAVDiscObject, uri.ToString(), index) != 1)
			{
				throw new ADAVException();
			}
			index++;
		}
		/// <summary>
		/// Same as above but passes the preferred pause length in seconds along with the track.
		/// </summary>
		public void AddTrackFromFile(Uri uri, double fPreferredPauseSeconds)
		{
			if (ADAV_DiscAudioInsertSegmentW_withPause(audioCDDisc.ADAVDiscObject, uri.ToString(), index, fPreferredPauseSeconds) != 1)
			{
				throw new ADAVException();
			}
			index++;
		}
	}
	/// <summary>
	/// Holds the six text fields that AudioCDDisc.GetMetaData reads, fixed at construction.
	/// </summary>
	public class AudioCDTrackMetaData
	{
		private string title = "";
		private string performer = "";
		private string songwriter = "";
		private string composer = "";
		private string arranger = "";
		private string message = "";
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscAudioGetSegmentMetaDataStringW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscAudioGetSegmentMetaDataStringW(IntPtr adavDisc, int segment, int audioMetaDataField);
		public AudioCDTrackMetaData(string title, string performer, string songwriter, string composer, string arranger, string message)
		{
			this.title = title;
			this.performer = performer;
			this.songwriter = songwriter;
			this.composer = composer;
			this.arranger = arranger;
			this.message = message;
		}
		public string Title => title;
		public string Performer => performer;
		public string Songwriter => songwriter;
		public string Composer => composer;
		public string Arranger => arranger;
		public string Message => message;
	}
	public class DataDisc : Disc
	{
		private Folder m_rootFolder;
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscDataSetTitleW", CallingConvention = CallingConvention.StdCall)]
		private static extern Types.Bool ADAV_DiscDataSetTitleW(IntPtr adavDisc, [MarshalAs(UnmanagedType.LPWStr)] string sTitle);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscDataGetTitleW", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscDataGetTitleW(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscGetTrackCount(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackStartBlocks", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetTrackStartBlocks(IntPtr adavDisc, int index);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackLengthBlocks", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetTrackLengthBlocks(IntPtr adavDisc, int index);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetTrackPregap", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetTrackPregap(IntPtr adavDisc, int index);
		public DataDisc(IntPtr adavDisc, Peru.Uri uri)
			: base(adavDisc, uri)
		{
			// The root folder is built once over the same disc handle with path "/".
			m_rootFolder = new Folder("/", this.adavDisc);
		}
		/// <summary>
		/// The setter discards the native Types.Bool result.
		/// </summary>
		public string Title
		{
			get
			{
				return Utils.GetStringFromIntPtr(ADAV_DiscDataGetTitleW(adavDisc));
			}
			set
			{
				ADAV_DiscDataSetTitleW(adavDisc, value);
			}
		}
		public Folder RootFolder => m_rootFolder;
		/// <summary>
		/// Each of these three methods reads the last track: the index is the track count minus
		/// one, so with 3 tracks it queries index 2 and with none it passes -1.
		/// </summary>
		public long GetStartBlock()
		{
			int index = ADAV_DiscGetTrackCount(adavDisc) - 1;
			return ADAV_DiscGetTrackStartBlocks(adavDisc, index);
		}
		public long GetLengthBlocks()
		{
			int index = ADAV_DiscGetTrackCount(adavDisc) - 1;
			return ADAV_DiscGetTrackLengthBlocks(adavDisc, index);
		}
		public long GetPregap()
		{
			int index = ADAV_DiscGetTrackCount(adavDisc) - 1;
			return ADAV_DiscGetTrackPregap(adavDisc, index);
		}
	}
	public class DataDiscProject : ProjectBase
	{
		protected DataDisc dataDisc;
		[DllImport("adav2.dll", EntryPoint = "ADAV_CreateDataProject", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_CreateDataProject(IntPtr adavObject);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DataProjectPrepareVideoTS", CallingConvention = CallingConvention.StdCall)]
		private static extern Types.Bool ADAV_DataProjectPrepareVideoTS(IntPtr adavObject, [MarshalAs(UnmanagedType.LPWStr)] string sVideoTSFolder);
		/// <summary>
		/// Checks the virtual disc handle and throws with the last error when it is zero, before
		/// any DataDisc is built.
		/// </summary>
		public DataDiscProject()
			: base(ADAV_CreateDataProject(ADAV.ADAVObject))
		{
			IntPtr adavDisc = ADAV_ProjectGetVirtualDisc(base.ADAVProjectObject);
			if (adavDisc == IntPtr.Zero)
			{
				throw new ADAVException();
			}
			dataDisc = new DataDisc(adavDisc, new Peru.Uri("adavppvirtualdisc://"));
		}
		public DataDisc VirtualDisc => dataDisc;
		/// <summary>
		/// Passes a native folder path to the library for preparation; a Types.Bool FALSE result
		/// throws with the last error.
		/// </summary>
		public void PrepareVideoTSFolder(string sNativeFolder)
		{
			if (ADAV_DataProjectPrepareVideoTS(base.ADAVProjectObject, sNativeFolder) == Types.Bool.FALSE)
			{
				throw new ADAVException();
			}
		}
	}
	/// <summary>
	/// View over a native disc handle and its URI; every property except URI and ADAVDiscObject
	/// makes a fresh native call, so values are not cached between reads.
	/// </summary>
	public class Disc
	{
		private Peru.Uri uri = null;
		protected IntPtr adavDisc = IntPtr.Zero;
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetMediumType", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscGetMediumType(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscIsEmpty", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscIsEmpty(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscIsWritable", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscIsWritable(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetWriteSpeedList", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscGetWriteSpeedList(IntPtr adavDisc, int speedUnit);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscIsErasable", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_DiscIsErasable(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetCapacityBytes", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern long ADAV_DiscGetCapacityBytes(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscManufacturerGetIdW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscManufacturerGetIdW(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscManufacturerGetNameW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscManufacturerGetNameW(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscGetMediaIdW", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DiscGetMediaIdW(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscIsMDisc", ExactSpelling = true)]
		private static extern int ADAV_DiscIsMDisc(IntPtr adavDisc);
		[DllImport("adav2.dll", EntryPoint = "ADAV_DiscHasHiddenAudioTrackInPregap", ExactSpelling = true)]
		private static extern int ADAV_DiscHasHiddenAudioTrackInPregap(IntPtr adavDisc);
		public Disc(IntPtr adavDisc, Peru.Uri uri)
		{
			this.adavDisc = adavDisc;
			this.uri = uri;
		}
		public Types.MediumType MediumType => (Types.MediumType)ADAV_DiscGetMediumType(adavDisc);
		public Peru.Uri URI => uri;
		/// <summary>
		/// These native boolean queries count only 1 as true; any other value reads as false.
		/// </summary>
		public bool IsEmpty => ADAV_DiscIsEmpty(adavDisc) == 1;
		public bool IsErasable => ADAV_DiscIsErasable(adavDisc) == 1;
		public bool IsWritable => ADAV_DiscIsWritable(adavDisc) == 1;
		public long CapacityBytes => ADAV_DiscGetCapacityBytes(adavDisc);
		public IntPtr ADAVDiscObject => adavDisc;
		public string ManufacturerId => Utils.GetStringFromIntPtr(ADAV_DiscManufacturerGetIdW(adavDisc));
		public string ManufacturerName => Utils.GetStringFromIntPtr(ADAV_DiscManufacturerGetNameW(adavDisc));
		public string MediaId => Utils.GetStringFromIntPtr(ADAV_DiscGetMediaIdW(adavDisc));
		public bool IsMDisc => ADAV_DiscIsMDisc(adavDisc) == 1;
		public bool HasHiddenAudioTrackInPregap => ADAV_DiscHasHiddenAudioTrackInPregap(adavDisc) == 1;
		/// <summary>
		/// A null speed list from the library gives an empty read-only list rather than null;
		/// speedUnits is passed as its int value.
		/// </summary>
		public ReadOnlyCollection<double> GetWriteSpeeds(Types.DriveSpeedUnits speedUnits)
		{
			IntPtr pSpeeds = ADAV_DiscGetWriteSpeedList(adavDisc, (int)speedUnits);
			List<double> list = new List<double>();
			if (pSpeeds != IntPtr.Zero)
			{
				list = Utils.GetDoublesFromIntPtr(pSpeeds);
			}
			return list.AsReadOnly();
		}
	}
	/// <summary>
	/// Erases by running ADAV_ProjectWrite on the given project and reports progress through the
	/// ProgressCallback event.
	/// </summary>
	public class DiscEraser
	{
		private Interfaces.IProject project;
		/// <summary>
		/// Holds the delegate given to native code so it stays reachable for the eraser's lifetime;
		/// without this field it could be collected while the library still calls it.
		/// </summary>
		private Types.ProgressCallback progressCallback;
		[DllImport("adav2.dll", EntryPoint = "ADAV_ProjectWrite", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_ProjectWrite(IntPtr adavProject);
		[DllImport("adav2.dll", EntryPoint = "ADAV_ProjectSetFinalizePolicy", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_ProjectSetFinalizePolicy(IntPtr adavProject, int finalizePolicy);
		[DllImport("adav2.dll", EntryPoint = "ADAV_ProjectSetWriteOpenTray", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_ProjectSetWriteOpenTray(IntPtr adavProject, int openTray);
		[DllImport("adav2.dll", EntryPoint = "ADAV_ProjectGetWriteOpenTray", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_ProjectGetWriteOpenTray(IntPtr adavProject);
		[DllImport("adav2.dll", EntryPoint = "ADAV_ProjectSetProgressCallback", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int ADAV_ProjectSetProgressCallback(IntPtr adavProject, [MarshalAs(UnmanagedType.FunctionPtr)] Types.ProgressCallback callback, IntPtr userData);
		public event Types.ProgressCallbackHandler ProgressCallback;
		public DiscEraser(Interfaces.IProject project)
		{
			this.project = project;
			// The callback is registered during construction with no user data and its result is
			// not checked; handlers can be attached to the event any time before Erase runs.
			progressCallback = ProgressCallbackFunc;
			ADAV_ProjectSetProgressCallback(this.project.ADAVProjectObject, progressCallback, IntPtr.Zero);
		}
		public void Erase()
		{
			if (ADAV_ProjectWrite(project.ADAVProjectObject) != 1)
			{
				throw new ADAVException();
			}
		}
		/// <summary>
		/// The setter throws with the last error when the native call does not return 1.
		/// </summary>
		public bool OpenTray
		{
			get
			{
				return ADAV_ProjectGetWriteOpenTray(project.ADAVProjectObject) == 1;
			}
			set
			{
				if (ADAV_ProjectSetWriteOpenTray(project.ADAVProjectObject, value ? 1 : 0) != 1)
				{
					throw new ADAVException();
				}
			}
		}
		/// <summary>
		/// Returns 1 when no handler is attached; otherwise the handler's true or false goes back
		/// as 1 or 0. With several handlers on the event, only the last one's return value counts.
		/// </summary>
		public int ProgressCallbackFunc(IntPtr context, IntPtr ADAVObject, int action, double progress)
		{
			if (this.ProgressCallback != null)
			{
				if (this.ProgressCallback((Types.Actions)action, progress))
				{
					return 1;
				}
				return 0;
			}
			return 1;
		}
	}
}
