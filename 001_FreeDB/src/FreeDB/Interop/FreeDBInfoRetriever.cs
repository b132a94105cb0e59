/*
 * Drives a native FreeDB lookup for one disc as a step-wise state machine and turns its outcome
 * into managed objects. The constructor creates the native retriever from a FreeDBDiscInfo handle,
 * the application name and the application version. It also hands over a log callback, which is
 * relayed to the OnLogEntry event. Callers then call Work repeatedly or WorkAll once. Whenever the
 * native state is DiscDialog and OnFoundSeveralDiscs has a subscriber, the handler receives the
 * candidate discs. Its choice is passed back through SetSelectedDisc, and a null choice cancels
 * the run. Once finished, HasError, ErrorDescription and GetAudioCDInfo expose the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Peru;


namespace FreeDB.Interop
{
    /// <summary>
    /// Main object to obtain CD information from a FreeDB server
    /// </summary>
    public class FreeDBInfoRetriever : BaseObject
    {

        #region Definitions of types for bridge

        /// <summary>
        /// State machine status of this object
        /// </summary>
        public enum State
        {
            /// <summary>
            /// These values must match the integers returned by the native getState, because
            /// CurrentState casts them straight to this enum.
            /// </summary>
            Begin = 0,
            Query = 1,
            SelectResult = 2,
            DiscDialog = 3,
            Read = 4,
            Finished = 5
        }


        /// <summary>
        /// Matches the native log callback signature. Both strings arrive as UTF-16 pointers and
        /// are marshaled to managed strings before LogEntryCallbackRelay runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void LogEntryCallback(
            int nLogLevel,
            [MarshalAs(UnmanagedType.LPWStr)]
          string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)]
          string sText
        );
        /// <summary>
        /// Holds the delegate handed to native code so the garbage collector does not reclaim it
        /// while the native retriever may still call it.
        /// </summary>
        private LogEntryCallback m_logEntryCallback;


        // log entry hook
        public delegate void OnLogEntryHandler(
          Log.LogLevel nLogLevel,
          string sComponent,
          string sText
        );
        /// <summary>
        /// Raised from LogEntryCallbackRelay for each native log entry. With no subscriber, entries
        /// are dropped.
        /// </summary>
        public event OnLogEntryHandler OnLogEntry;


        // found several discs dialog hook
        public delegate FreeDBDiscDesc OnFoundSeveralDiscsHandler(
          List<FreeDBDiscDesc> foundDiscs
        );
        /// <summary>
        /// Consulted by Work and WorkAll only in the DiscDialog state, and a null return cancels
        /// the lookup. With no subscriber, Work calls the native step as usual.
        /// </summary>
        public event OnFoundSeveralDiscsHandler OnFoundSeveralDiscs;

        #endregion


        #region FreeDB bridge declarations

        /// <summary>
        /// The returned handle becomes this object's instance. The log callback is marshaled to a
        /// function pointer from the delegate kept in m_logEntryCallback.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_InfoRetriever_CreateObject(
          IntPtr pDiscInfo,

          [MarshalAs(UnmanagedType.LPWStr)]
          string sAppNameNoSpace,
          [MarshalAs(UnmanagedType.LPWStr)]
          string sAppVersion,

          LogEntryCallback logCallback
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_InfoRetriever_setAutoSelectResultIfPossible(
          IntPtr pRetriever,

          bool bValue
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_InfoRetriever_getAutoSelectResultIfPossible(
          IntPtr pRetriever
        );

        /// <summary>
        /// Returns 1 when the state machine has finished, and Work maps that to true.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_InfoRetriever_work(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_InfoRetriever_cancel(
          IntPtr pRetriever
        );

        /// <summary>
        /// Runs native steps in one call and returns 1 when finished. WorkAll may call it twice
        /// around a disc choice.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_InfoRetriever_workAll(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_InfoRetriever_hasFinished(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_InfoRetriever_hasError(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_InfoRetriever_getErrorDescription(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_InfoRetriever_getAudioCDInfo(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int FreeDB_InfoRetriever_getState(
          IntPtr pRetriever
        );

        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr FreeDB_InfoRetriever_getFoundDiscs(
          IntPtr pRetriever
        );

        /// <summary>
        /// Takes the native handle of a FreeDBDiscDesc, or a zero handle when SetSelectedDisc
        /// receives null.
        /// </summary>
        [DllImport("freedb_shared.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void FreeDB_InfoRetriever_setSelectedDisc(
          IntPtr pRetriever,

          IntPtr pSelectedDiscDesc
        );

        #endregion


        #region Construction + Destruction

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="discInfo"></param>
        /// <param name="sAppNameNoSpace"></param>
        /// <param name="sAppVersion"></param>
        public FreeDBInfoRetriever(
          FreeDBDiscInfo discInfo,
          string sAppNameNoSpace,
          string sAppVersion
        ) : base(IntPtr.Zero)
        {
            // Without a valid disc info, no native retriever is created. Work, WorkAll, IsFinished
            // and HasError then all report true without touching native code.
            if (discInfo == null || !discInfo.IsValid)
            {
                return;
            }

            // Created before the native call and kept in the field so it lives as long as this
            // object.
            m_logEntryCallback = new LogEntryCallback(LogEntryCallbackRelay);

            // Assigns the protected handle from BaseObject directly, because the base constructor
            // has already run with a zero handle.
            instance = FreeDB_InfoRetriever_CreateObject(
                discInfo.Instance,

                sAppNameNoSpace,
                sAppVersion,

                m_logEntryCallback
            );
        }


        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="_Instance"></param>
        public FreeDBInfoRetriever(
          IntPtr _Instance
        ) : base(_Instance)
        {
        }


        /// <summary>
        /// Destructor part
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new void DisposeInstance()
        {
            // The delegate reference is dropped only when a native retriever exists, and only
            // after that does the base class release the handle.
            if (instance != IntPtr.Zero)
            {
                m_logEntryCallback = null;
            }

            base.DisposeInstance();
        }

        #endregion


        #region Access functions

        /// <summary>
        /// Is this object in a valid state
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Instance != IntPtr.Zero;
            }
        }


        /// <summary>
        /// Select firt or default result from a list of found CD's by the FreedDB
        /// query
        /// </summary>
        public bool DoAutoSelectResultIfPossible
        {
            set
            {
                FreeDB_InfoRetriever_setAutoSelectResultIfPossible(Instance, value);
            }
            get
            {
                // Only a native result of exactly 1 maps to true.
                return FreeDB_InfoRetriever_getAutoSelectResultIfPossible(Instance) == 1;
            }
        }


        /// <summary>
        /// Call to do next step of query in a work queue.
        /// </summary>
        /// <returns>FINISHED STATUS: TRUE: finished, FALSE: not finished</returns>
        public bool Work()
        {
            // An invalid object counts as finished, so a loop such as while (!Work()) ends at
            // once.
            if (!IsValid)
            {
                return true;
            }

            // Special dialog case: 
            // several found discs from query. Must be resolved by
            // user interaction. 
            if (CurrentState == State.DiscDialog &&
              OnFoundSeveralDiscs != null)
            {
                // The handler runs synchronously on the calling thread and receives a freshly
                // built list of wrapped disc descriptors.
                FreeDBDiscDesc selectedDisc = OnFoundSeveralDiscs(
                  GetFoundDiscs()
                );

                if (selectedDisc == null)
                {
                    // prevent continue
                    Cancel();
                }
                else
                {
                    SetSelectedDisc(selectedDisc);
                }

                // Returns false without a native step. The next Work call continues from either
                // the selection or the cancellation.
                return false;
            }

            // If the state is DiscDialog but no handler is subscribed, this native step runs
            // anyway.
            return FreeDB_InfoRetriever_work(Instance) == 1;
        }


        /// <summary>
        /// Set work status to finished
        /// </summary>
        public void Cancel()
        {
            if (Instance != IntPtr.Zero)
            {
                // The cancel request is skipped for a zero handle, so calling Cancel on an invalid
                // object does nothing.
                FreeDB_InfoRetriever_cancel(Instance);
            }
        }


        /// <summary>
        /// Call work to process loop repeatedly until finished.
        /// </summary>
        /// <returns>Same as Work</returns>
        public bool WorkAll()
        {
            if (!IsValid)
            {
                return true;
            }

            // A result of 1 ends the call at once. Any other result leads to a check for a pending
            // disc choice.
            bool bFinished = FreeDB_InfoRetriever_workAll(Instance) == 1;
            if (bFinished)
            {
                return bFinished;
            }

            // special dialog query
            if (CurrentState == State.DiscDialog &&
              OnFoundSeveralDiscs != null)
            {
                FreeDBDiscDesc selectedDisc = OnFoundSeveralDiscs(
                  GetFoundDiscs()
                );

                if (selectedDisc == null)
                {
                    // prevent continue
                    Cancel();
                }
                else
                {
                    SetSelectedDisc(selectedDisc);
                }

                // Only one dialog round is handled per call. If this second native run ends
                // unfinished again, false is returned and the caller calls Work or WorkAll again.
                bFinished = FreeDB_InfoRetriever_workAll(Instance) == 1;
            }

            return bFinished;
        }


        /// <summary>
        /// Get current status of state machine
        /// </summary>
        public State CurrentState
        {
            get
            {
                if (IsValid)
                {
                    // The raw int is cast without a range check, so native values outside 0 to 5
                    // become unnamed State values.
                    return (State)FreeDB_InfoRetriever_getState(Instance);
                }

                // An invalid object reports Finished, which matches Work and WorkAll returning
                // true for it.
                return State.Finished;
            }
        }


        /// <summary>
        /// Has state machine finished?
        /// </summary>
        public bool IsFinished
        {
            get
            {
                // True for an invalid object, in line with CurrentState reporting Finished.
                return
                  !IsValid ||
                  FreeDB_InfoRetriever_hasFinished(Instance) == 1;
            }
        }


        /// <summary>
        /// Has an error occurred?
        /// </summary>
        public bool HasError
        {
            get
            {
                // An invalid object counts as an error, so HasError is true even though
                // ErrorDescription returns null for it.
                return
                  !IsValid ||
                  FreeDB_InfoRetriever_hasError(Instance) == 1;
            }
        }


        /// <summary>
        /// Get string with error description
        /// </summary>
        /// <returns>Is NULL when no error exists</returns>
        public string ErrorDescription
        {
            get
            {
                if (!IsValid)
                {
                    return null;
                }

                return Utils.getStringFromIntPtr(
                  FreeDB_InfoRetriever_getErrorDescription(
                    Instance
                  )
                );
            }
        }


        /// <summary>
        /// Get the resulting audio CD information
        /// </summary>
        /// <returns></returns>
        public AudioCDInfo GetAudioCDInfo()
        {
            if (!IsValid)
            {
                return null;
            }

            // A zero pointer from the native side becomes null, so callers check the result before
            // reading titles or tracks.
            IntPtr pAudioCDInfo = FreeDB_InfoRetriever_getAudioCDInfo(Instance);

            if (pAudioCDInfo == IntPtr.Zero)
            {
                return null;
            }

            return new AudioCDInfo(pAudioCDInfo);
        }


        /// <summary>
        /// Get audio CD list from found discs
        /// </summary>
        /// <returns></returns>
        public List<FreeDBDiscDesc> GetFoundDiscs()
        {
            if (!IsValid)
            {
                return null;
            }

            // An invalid retriever returns null. A valid one always gets a list, which is empty
            // when the native enumerator pointer is zero.
            return GetDiscListFromEnum(FreeDB_InfoRetriever_getFoundDiscs(Instance));
        }


        /// <summary>
        /// Set found disc which should be used for reading the audio CD info
        /// </summary>
        /// <param name="selectedDisc"></param>
        public void SetSelectedDisc(
          FreeDBDiscDesc selectedDisc
        )
        {
            if (IsValid)
            {
                // A null selection is passed to native code as a zero handle.
                FreeDB_InfoRetriever_setSelectedDisc(
                  Instance,

                  (selectedDisc != null) ? selectedDisc.Instance : IntPtr.Zero
                );
            }
        }

        #endregion


        #region Private

        /// <summary>
        /// Called when a logging entry has been added from library
        /// </summary>
        /// <param name="nLogLevel"></param>
        /// <param name="sComponent"></param>
        /// <param name="sText"></param>
        private void LogEntryCallbackRelay(
          int nLogLevel,

          [MarshalAs(UnmanagedType.LPWStr)]
          string sComponent,

          [MarshalAs(UnmanagedType.LPWStr)]
          string sText
        )
        {
            // With no OnLogEntry subscriber, the native log entry is discarded.
            if (OnLogEntry != null)
            {
                // The native level integer is cast to Log.LogLevel as is, with no range check.
                OnLogEntry(
                  (Log.LogLevel)nLogLevel,
                  sComponent,
                  sText
                );
            }
        }


        /// <summary>
        /// Obtains disc acquisition query. List is to be selected from.
        /// </summary>
        /// <param name="pFoundDiscsEnum"></param>
        /// <returns>List object - empty when error</returns>
        protected static List<FreeDBDiscDesc> GetDiscListFromEnum(
          IntPtr pFoundDiscsEnum
        )
        {
            List<FreeDBDiscDesc> list = new List<FreeDBDiscDesc>();

            if (pFoundDiscsEnum != IntPtr.Zero)
            {
                // Wrapping the pointer in Peru.Enum lets HasMore and
                // FreeDBDiscDesc.GetNextFromEnum step through the native enumerator.
                Peru.Enum discsEnum = new Peru.Enum(pFoundDiscsEnum);
                while (discsEnum.HasMore())
                {

                    FreeDBDiscDesc disc = FreeDBDiscDesc.GetNextFromEnum(
                      discsEnum
                    );

                    // Null descriptors are skipped, so the returned list holds only non-null
                    // wrapped entries.
                    if (disc != null)
                    {
                        list.Add(disc);
                    }
                }
            }

            return list;
        }
        #endregion
    }
}
