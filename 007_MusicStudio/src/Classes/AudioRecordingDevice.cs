/*
 * Wraps one audio input device for recording. It keeps the device's display state, starts a
 * background worker that opens the device, and then either idles (test mode) or streams through a
 * TrackConverter into the project's codec. At the end it adds the resulting file to the project or
 * deletes it. Callbacks from AudioSource feed throttled level meters, the elapsed seconds and the
 * waiting-for-data flag. Any exception in the worker becomes an error key plus a localized
 * message, which is passed to the caller's error callback. Only one worker can run at a time
 * because m_recordingThread doubles as the running flag.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using Peru;
using Peru.ID3;
using Peru.Media;
using Peru.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace MusicStudio.Classes
{
    public class AudioRecordingDevice : BaseBindingItem, IDisposable
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Tri-state cache for CanRecord: -1 means not probed yet, 0 means the probe is running or
        /// failed, and 1 means it succeeded; the probe runs at most once per instance.
        /// </summary>
        private int m_nCanRecord = -1;

        /// <summary>
        /// True only while CanRecord is probing; the position and level callbacks check it to abort
        /// at the first data and skip meter updates, and the button texts treat the probe as not
        /// recording.
        /// </summary>
        private bool m_bIsCanRecordTest = false;

        private string m_sName;

        private MediaAPI m_api;

        private AudioDeviceState m_state;

        private bool m_bIsSelected;

        private AudioInDevice m_device;

        /// <summary>
        /// Builds an entry with no AudioInDevice, so MediaAPI and State come from these arguments,
        /// Volume reads 1.0, CanRecord is false and no callbacks are wired.
        /// </summary>
        public AudioRecordingDevice(string sName, MediaAPI api, AudioDeviceState state)
        {
            this.m_sName = sName;
            this.m_api = api;
            this.m_state = state;
            this.IsLoopBack = false;
        }

        /// <summary>
        /// With a null device only the name is set, to an empty string; otherwise the callback
        /// delegates are created here once and kept in fields for this object's lifetime.
        /// </summary>
        public AudioRecordingDevice(AudioInDevice device)
        {
            this.m_device = device;
            if (this.m_device == null)
            {
                this.m_sName = "";
            }
            else
            {
                this.m_sName = device.Name;
                this.m_api = device.MediaAPI;
                // Loopback is also detected by name: spaces are removed and the name is
                // lowercased, so "Stereo Mix" becomes "stereomix" and counts even when the device
                // does not flag itself.
                string sCheck = this.m_sName.Replace(" ", "").ToLower();
                this.IsLoopBack = device.IsLoopBack || sCheck.Contains("loopback") || sCheck.Contains("stereomix");
                this.m_progressCallback = AudioConvertCallbackFunc;
                this.m_recordingCallback = RecordingCallbackFunc;
                this.m_recordingReadTimeoutCallback = RecordingReadTimeoutCallbackFunc;
                this.m_recordingVolumeCallback = RecordingVolumeCallbackFunc;
            }
        }

        /// <summary>
        /// Finalizer runs the same Dispose path, which stops any worker and disposes the device.
        /// </summary>
        ~AudioRecordingDevice()
        {
            this.Dispose();
        }

        public string Name
        {
            get
            {
                return this.m_sName;
            }
            set
            {
                this.m_sName = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Reads from the live device when there is one, otherwise from the constructor values;
        /// State follows the same rule.
        /// </summary>
        public MediaAPI MediaAPI
        {
            get
            {
                if (this.m_device == null)
                {
                    return this.m_api;
                }

                return this.m_device.MediaAPI;
            }
        }

        public AudioDeviceState State
        {
            get
            {
                if (this.m_device == null)
                {
                    return this.m_state;
                }

                return this.m_device.State;
            }
        }

        /// <summary>
        /// Design mode shows a fixed 0.7, and without a device the value is 1.0 and writes are
        /// ignored; writing the current value raises no notification.
        /// </summary>
        public double Volume
        {
            get
            {
                if (IsInDesignMode)
                {
                    return 0.7;
                }

                if (this.m_device == null)
                {
                    return 1.0;
                }

                return this.m_device.Volume;
            }
            set
            {
                if (this.m_device == null || this.m_device.Volume == value)
                {
                    return;
                }

                this.m_device.Volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public AudioInDevice Device
        {
            get
            {
                return this.m_device;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.m_bIsSelected;
            }
            set
            {
                if (value == this.m_bIsSelected)
                {
                    return;
                }

                this.m_bIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Set only in constructors here; it also decides whether the TrackConverter gets the
        /// encoder-exception filter.
        /// </summary>
        public bool IsLoopBack
        {
            get;
            protected set;
        }

        /// <summary>
        /// Holds the internal error key, either an exception message or "Start.Recording";
        /// CanRecord relies on it staying null when a probe succeeds.
        /// </summary>
        public string LastRecordingErrorType
        {
            get;
            set;
        }

        /// <summary>
        /// User-facing text for the last error, built from a language lookup with %DEVICENAME%,
        /// %APINAME%, %FILEPATH% or %ERROR_MESSAGE% replaced.
        /// </summary>
        public string LastLocalizedRecordingErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Signature of the caller-supplied error callback, which receives this device, the
        /// internal error key and the localized message.
        /// </summary>
        public delegate void RecordingErrorHandler(object sender, string sErrorType, string sLocalizedErrorMessage);

        /// <summary>
        /// Raised for each recorded position, and with -1.0 on read timeouts; a handler returning
        /// false aborts the recording.
        /// </summary>
        public event Types.ProgressHandler RecordingProgress;

        /// <summary>
        /// Raised on the worker thread when a real recording starts, before any validation;
        /// RecordingStopped then fires for the same run from the worker's finally block.
        /// </summary>
        public event EventHandler RecordingStarted;

        public event EventHandler RecordingStopped;

        /// <summary>
        /// Probes once by starting a test recording with no error callback and calling
        /// StopRecording right away, which blocks the reading thread for up to about five seconds.
        /// During the probe the position callback aborts at the first data. If
        /// LastRecordingErrorType is still null afterwards, the device counts as usable. Example:
        /// the device opens and no exception occurs, so m_nCanRecord becomes 1 and later reads skip
        /// the probe. A read before the probe while a recording runs gives true and does not probe.
        /// </summary>
        public bool CanRecord
        {
            get
            {
                if (IsInDesignMode)
                {
                    return true;
                }

                if (this.m_device == null)
                {
                    return false;
                }

                if (this.m_nCanRecord < 0)
                {
                    // A running recording shows the device records; it is not stopped for a probe,
                    // which runs on a later read.
                    if (this.m_recordingThread != null)
                    {
                        return true;
                    }

                    // Set to 0 before probing, so any read while the probe runs returns false
                    // rather than starting another probe.
                    this.m_nCanRecord = 0;

                    m_bIsCanRecordTest = true;
                    LastRecordingErrorType = null;
                    StartTestRecordingAsync(null);
                    StopRecording();
                    m_bIsCanRecordTest = false;
                    if (LastRecordingErrorType == null)
                    {
                        this.m_nCanRecord = 1;
                    }
                }

                return this.m_nCanRecord > 0;
            }
        }

        /// <summary>
        /// Set by StopRecording or by a callback whose handler asked to stop. It is polled by the
        /// converter progress callback, the position and timeout callbacks, and the test-mode wait
        /// loop. StartRecordingWorker clears it.
        /// </summary>
        private bool m_bRecordingAborted;

        /// <summary>
        /// Selects test mode (open the device, write no file) or a real recording; set by the start
        /// methods and reset to false in the worker's finally block.
        /// </summary>
        private bool m_bIsInTestMode;

        private DateTime m_lastRecSecondsUpdateTime = DateTime.Now;

        /// <summary>
        /// RecordSeconds is pushed to bindings at most once per this many milliseconds.
        /// </summary>
        private readonly int RECORD_SECONDS_UPDATE_TIMEOUT = 250;

        private DateTime m_lastRecVolumeUpdateTime = DateTime.Now;

        /// <summary>
        /// Peak-hold accumulator for the left [0] and right [1] levels between meter updates.
        /// </summary>
        private double[] m_volumeBuffer = new double[2];

        /// <summary>
        /// Meter refresh interval in milliseconds.
        /// </summary>
        private readonly int VOLUME_UPDATE_TIMEOUT = 150;

        /// <summary>
        /// True while a real recording has started but no positive position has arrived yet, and
        /// again after a read timeout; test recordings start with it false.
        /// </summary>
        private bool m_bIsWaitingForData;

        /// <summary>
        /// Non-null exactly while a worker is active: it is set in StartRecordingWorker and cleared
        /// in the worker's finally block, so IsRecording and StopRecording use it as the running
        /// flag.
        /// </summary>
        private BackgroundWorker m_recordingThread;

        private ICodec m_recordingCodec;

        /// <summary>
        /// Target of a real recording; null in test mode; disposed and cleared when the worker
        /// ends.
        /// </summary>
        private Peru.Uri m_recordTargetFile;


        private double m_fRecordLeftVolume;
        private double m_fRecordRightVolume;

        private double m_fRecordSeconds;


        /// <summary>
        /// Caller's error callback for the current run; it is cleared after a start failure is
        /// reported and in the worker's finally block, so it fires at most once per run.
        /// </summary>
        private RecordingErrorHandler m_currentRecordingErrorCallback;

        /// <summary>
        /// Created in the device constructor and handed to the TrackConverter and AudioSource on
        /// each run.
        /// </summary>
        private AudioEncoder.AudioEncoderCallback m_progressCallback;

        private AudioSource.RecordingCallbackHandler m_recordingCallback;
        private AudioSource.RecordingReadTimeoutCallbackHandler m_recordingReadTimeoutCallback;
        private AudioSource.RecordingVolumeCallbackHandler m_recordingVolumeCallback;

        /// <summary>
        /// Uses the project codec if the current project is a RecordProject with a codec, otherwise
        /// the codec found by the name "MP3"; no file is written and DontAddFile is set. If the
        /// worker cannot start, the "Start.Recording" key and the internal-error message are set
        /// and reported synchronously to the callback. While a recording runs nothing is started.
        /// </summary>
        public void StartTestRecordingAsync(RecordingErrorHandler errorCallback)
        {
            // A running recording keeps its codec, target, mode and callback; no test is started.
            if (this.m_recordingThread != null)
            {
                log.Warning("AudioRecordingDevice: Recording already running (Test-Mode: True)");
                return;
            }

            RecordProject project = AppInfo.GetProjectAs<RecordProject>();
            if (project != null && project.Codec != null)
            {
                m_recordingCodec = project.Codec;
            }
            else
            {
                m_recordingCodec = CodecFactory.FindCodecByName("MP3");
            }

            m_currentRecordingErrorCallback = errorCallback != null
                ? new RecordingErrorHandler(errorCallback)
                : null;
            // Must be set before StartRecordingWorker, because it decides the initial
            // m_bIsWaitingForData and the worker's path.
            m_bIsInTestMode = true;
            m_recordTargetFile = null;
            DontAddFile = true;

            if (!StartRecordingWorker())
            {
                LastRecordingErrorType = "Start.Recording";
                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                    "MusicStudio.AudioRecordingDevice.Error.InternalError.Text",
                    "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace("%DEVICENAME%", Name);
                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
                    m_currentRecordingErrorCallback = null;
                }
            }
        }

        /// <summary>
        /// Builds the target from the project's file name plus the codec's first extension, inside
        /// the project's selected folder. Without a RecordProject or codec the codec is cleared, so
        /// StartRecordingWorker fails and the start error is reported as in test mode.
        /// </summary>
        public void StartRecordingAsync(RecordingErrorHandler errorCallback)
        {
            RecordProject project = AppInfo.GetProjectAs<RecordProject>();
            if (project != null && project.Codec != null)
            {
                m_bIsInTestMode = false;

                string filename = project.Filename + project.Codec.FileExtension[0];
                m_recordTargetFile = FilenameGenerator.GenerateTargetUri(project.SelectedFolder, filename, true);

                m_recordingCodec = project.Codec;
                DontAddFile = false;
            }
            else
            {
                log.Warning("AudioRecordingDevice: Missing Project or codec for recording.");
                // A null codec makes StartRecordingWorker return false, which leads into the error
                // report below.
                m_recordingCodec = null;
            }

            m_currentRecordingErrorCallback = errorCallback != null
                ? new RecordingErrorHandler(errorCallback)
                : null;

            if (!StartRecordingWorker())
            {
                LastRecordingErrorType = "Start.Recording";
                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                    "MusicStudio.AudioRecordingDevice.Error.InternalError.Text",
                    "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace("%DEVICENAME%", Name);
                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
                    m_currentRecordingErrorCallback = null;
                }
            }
        }

        /// <summary>
        /// Returns false without side effects when the device, its native handle or the codec is
        /// missing, or when a worker already runs; the start methods report these cases as
        /// "Start.Recording". Otherwise it clears the last error and the abort flag, notifies the
        /// bound properties and launches DoWork.
        /// </summary>
        private bool StartRecordingWorker()
        {
            if (this.m_device == null || this.m_device.Instance == IntPtr.Zero || this.m_recordingCodec == null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Missing base device or codec for test (Test-Mode: {0})", m_bIsInTestMode.ToString()));
                return false;
            }

            if (this.m_recordingThread != null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Recording already running (Test-Mode: {0})", m_bIsInTestMode.ToString()));
                return false;
            }

            LastRecordingErrorType = null;
            LastLocalizedRecordingErrorMessage = null;

            this.m_bRecordingAborted = false;
            // A real recording shows "waiting for data" until the first positive position arrives,
            // while a test shows the meters right away.
            this.m_bIsWaitingForData = (!m_bIsInTestMode);
                
            this.m_recordingThread = new BackgroundWorker();
            if (this.m_recordingThread == null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Could not create BackgroundWorker (Test-Mode: {0})", m_bIsInTestMode.ToString()));
                return false;
            }

            // Stopping works through m_bRecordingAborted, not through the worker's own
            // cancellation support.
            this.m_recordingThread.WorkerSupportsCancellation = false;
            this.m_recordingThread.WorkerReportsProgress = false;
            this.m_recordingThread.DoWork += new DoWorkEventHandler(this.m_recordingThread_DoWork);
            this.m_recordingThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_recordingThread_RunWorkerCompleted);
                
            // Sent before RunWorkerAsync, because m_recordingThread is already set and IsRecording
            // reads true from here on.
            OnPropertyChanged("IsRecording");
            OnPropertyChanged("IsRecordingPaused");
            OnPropertyChanged("IsCurrentlyRecording");
            OnPropertyChanged("IsWaitingForData");
            OnPropertyChanged("RecordTestButtonText");
            OnPropertyChanged("RecordStartPauseButtonText");

            this.m_recordingThread.RunWorkerAsync();

            return true;
        }

        /// <summary>
        /// Design mode shows the recording controls as active.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                if (IsInDesignMode)
                {
                    return true;
                }

                return (this.m_recordingThread != null);
            }
        }

        public bool IsCurrentlyRecording
        {
            get
            {
                if (IsInDesignMode)
                {
                    return false;
                }

                // Also requires the device to be in RECORDING state with data flowing, so paused
                // and waiting both count as recording but not as currently recording.
                return (IsRecording && !m_bIsWaitingForData && m_device.State == AudioDeviceState.RECORDING);
            }
        }

        public bool IsRecordingPaused
        {
            get
            {
                if (IsInDesignMode)
                {
                    return true;
                }

                return (IsRecording && m_device.State == AudioDeviceState.PAUSED);
            }
        }

        /// <summary>
        /// False when idle or paused even if the flag is set, so a pause never shows as a data
        /// stall.
        /// </summary>
        public bool IsWaitingForData
        {
            get
            {
                if (IsInDesignMode)
                {
                    return false;
                }

                if (m_recordingThread == null || m_device.State == AudioDeviceState.PAUSED)
                {
                    return false;
                }

                return m_bIsWaitingForData;
            }
        }

        public string RecordTestButtonText
        {
            get
            {
                // While CanRecord probes, the buttons keep their idle "Start" wording.
                if (!this.IsRecording || m_bIsCanRecordTest)
                {
                    return Ash_Lang2.Interop.Lang._("MusicStudio.AudioRecordingDevice.TestButtonText.Start", "Start Test");
                }
                else
                {
                    return Ash_Lang2.Interop.Lang._("MusicStudio.AudioRecordingDevice.TestButtonText.Stop", "Stop Test");
                }
            }
        }

        public string RecordStartPauseButtonText
        {
            get
            {
                if (!this.IsRecording || m_bIsCanRecordTest)
                {
                    return Ash_Lang2.Interop.Lang._("MusicStudio.AudioRecordingDevice.ButtonText.Start", "Start");
                }
                else if (this.IsRecordingPaused)
                {
                    return Ash_Lang2.Interop.Lang._("MusicStudio.AudioRecordingDevice.ButtonText.Continue", "Continue");
                }
                {
                    return Ash_Lang2.Interop.Lang._("MusicStudio.AudioRecordingDevice.ButtonText.Pause", "Pause");
                }
            }
        }

        /// <summary>
        /// Set by the level callback at most every 150 ms and reset to 0 when a recording ends;
        /// RecordRightVolume works the same way.
        /// </summary>
        public double RecordLeftVolume
        {
            get
            {
                if (IsInDesignMode)
                {
                    return 0.5;
                }

                return this.m_fRecordLeftVolume;
            }
            set
            {
                this.m_fRecordLeftVolume = value;
                OnPropertyChanged("RecordLeftVolume");
            }
        }

        public double RecordRightVolume
        {
            get
            {
                if (IsInDesignMode)
                {
                    return 0.8;
                }

                return this.m_fRecordRightVolume;
            }
            set
            {
                this.m_fRecordRightVolume = value;
                OnPropertyChanged("RecordRightVolume");
            }
        }

        /// <summary>
        /// Elapsed position from the position callback, updated at most every 250 ms and reset to 0
        /// at the end of a run.
        /// </summary>
        public double RecordSeconds
        {
            get
            {
                if (IsInDesignMode)
                {
                    return 78.25;
                }

                return this.m_fRecordSeconds;
            }
            set
            {
                this.m_fRecordSeconds = value;
                OnPropertyChanged("RecordSeconds");
            }
        }

        /// <summary>
        /// When true at the end of a real recording, the target file is deleted instead of added to
        /// the project. The worker sets it true on entry and false only once the converter exists.
        /// Dispose sets it true, so disposing mid-recording discards the file.
        /// </summary>
        public bool DontAddFile
        {
            get;
            set;
        }

        /// <summary>
        /// Only raises the abort flag, which the worker sees through its callbacks or its wait
        /// loop. When waiting, it polls every 50 ms until the worker's finally block clears
        /// m_recordingThread. It gives up with a warning after 101 polls (about 5 s), and the
        /// worker may still be running then.
        /// </summary>
        public void StopRecording(bool bWaitUntilStopped = true)
        {
            if (this.m_recordingThread == null)
            {
                return;
            }

            log.Info("Stop recording (" + bWaitUntilStopped + ")");

            this.m_bRecordingAborted = true;
            if (bWaitUntilStopped)
            {
                int nTimeoutCount = 0;
                while (this.m_recordingThread != null)
                {
                    Thread.Sleep(50);
                    nTimeoutCount += 1;
                    if (nTimeoutCount > 100)
                    {
                        log.Warning("Stop Recording -> wait timeout");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the device between paused and recording based on its current state, then refreshes
        /// the pause-related bindings; it does nothing when no worker runs.
        /// </summary>
        public void TogglePauseRecording()
        {
            if (this.m_recordingThread == null)
            {
                return;
            }

            if (this.m_device.State == AudioDeviceState.PAUSED)
            {
                log.Info("Resume recording");
                this.m_device.StartRecording();
            }
            else
            {
                log.Info("Pause recording");
                this.m_device.PauseRecording();
            }
            OnPropertyChanged("IsRecordingPaused");
            OnPropertyChanged("IsCurrentlyRecording");
            OnPropertyChanged("IsWaitingForData");
            OnPropertyChanged("RecordStartPauseButtonText");
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread, so events and property notifications raised here
        /// reach handlers on that thread. It validates its inputs, opens the device with the best
        /// fitting format and wraps it in an AudioSource sized to the codec. It then either runs
        /// the TrackConverter or, in test mode, waits for the abort flag. Each check throws an
        /// exception whose message is the error key that the catch block maps to a localized text.
        /// </summary>
        private void m_recordingThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts true, so nothing is added if the run fails before the converter exists.
            DontAddFile = true;

            e.Result = m_bIsInTestMode;
            try
            {
                if ((!m_bIsInTestMode) && RecordingStarted != null)
                {
                    RecordingStarted(this, new EventArgs());
                }

                if (this.m_device == null)
                {
                    throw new Exception("Missing.AudioInDevice");
                }

                if (this.m_recordingCodec == null)
                {
                    throw new Exception("Missing.RecordingCodec");
                }

                if (this.m_bIsInTestMode)
                {
                    log.Info("Start recording test");
                }
                else
                {
                    if (this.m_recordTargetFile == null)
                    {
                        throw new Exception("Missing.TargetFileUri");
                    }

                    if (this.m_recordTargetFile.IsEmpty || this.m_recordTargetFile.IsFolder)
                    {
                        throw new Exception("Invalid.TargetFileUri");
                    }

                    log.Info("Start recording to: " + this.m_recordTargetFile.ToString());
                }

                // The request passed for the device format is fixed, while the AudioSource below
                // uses the codec's sample rate, channels and bytes per sample.
                using (AudioFormat format = this.m_device.FindBestFittingAudioFormat(44100, 2, 2))
                {
                    if (format == null)
                    {
                        throw new Exception("No.AudioFormat");
                    }

                    // A device left open by an earlier run is closed first, so Open applies the
                    // new format.
                    if (m_device.IsOpened)
                    {
                        this.m_device.Close();
                    }

                    log.Info("-> open recording device \"" + this.Name + "\" with format: " + format.SampleRate + ", " + format.BitRate + ", " + format.Channels);
                    this.m_device.Open(format);
                    if (!this.m_device.IsOpened)
                    {
                        throw new Exception("AudioInDevice.NotOpen");
                    }

                    // Clears peak-hold values left over from an earlier run.
                    m_volumeBuffer[0] = 0.0;
                    m_volumeBuffer[1] = 0.0;

                    using (AudioSource source = new AudioSource(this.m_device, m_recordingCodec.SampleRate, m_recordingCodec.Channels, m_recordingCodec.BytesPerSample))
                    {
                        if (source == null || !source.IsOk)
                        {
                            throw new Exception("No.AudioSource");
                        }

                        // The position and timeout callbacks return false once the abort flag is
                        // set, and so does the converter progress callback; this is how
                        // StopRecording ends a running recording.
                        source.SetRecordingCallback(m_recordingCallback);
                        source.SetRecordingReadTimeoutCallback(m_recordingReadTimeoutCallback);
                        source.SetRecordingVolumeCallback(m_recordingVolumeCallback);

                        TrackConverter convert = null;
                        if (!m_bIsInTestMode)
                        {
                            DontAddFile = false;
                            convert = new TrackConverter(source, this.m_recordingCodec, this.m_recordTargetFile, false);
                            if (convert == null)
                            {
                                throw new Exception("No.TrackConverter");
                            }

                            convert.ConvertCallback = m_progressCallback;
                            // Loopback sources get a filter that returns false for one specific
                            // encoder exception; see TrackConverter_OnDoThrowEncoderException.
                            if (IsLoopBack)
                            {
                                convert.OnDoThrowEncoderException += new TrackConverter.OnDoThrowEncoderExceptionHandler(this.TrackConverter_OnDoThrowEncoderException);
                            }

                            log.Info("AudioRecordingDevice: Started recording to: " + this.m_recordTargetFile.ToString());
                        }
                        else
                        {
                            log.Info("AudioRecordingDevice: Started recording test");
                        }

                        this.m_device.StartRecording();
                        if (convert != null)
                        {
                            // Execute runs on this worker thread and returns before the cleanup
                            // steps below.
                            convert.Execute();
                            convert = null;
                        }
                        else
                        {
                            // Test mode keeps the device recording with no output until
                            // StopRecording or the probe's first position callback sets the abort
                            // flag; the flag is polled every 20 ms.
                            while (!this.m_bRecordingAborted)
                            {
                                Thread.Sleep(20);
                            }
                        }

                        e.Result = true;

                        // Meters and elapsed time return to zero in the UI once capture ends.
                        RecordLeftVolume = 0.0;
                        RecordRightVolume = 0.0;
                        RecordSeconds = 0.0;
                        m_bIsWaitingForData = false;

                        log.Info("AudioRecordingDevice: Stop recording");
                    }

                    // Only real recordings produce a file. It is deleted when DontAddFile was set
                    // during the run, for example by Dispose; otherwise it is handed to the
                    // current project as a single file from its parent folder. A failed delete is
                    // only logged.
                    if (!m_bIsInTestMode)
                    {
                        if (DontAddFile)
                        {
                            try
                            {
                                Peru.System.DeleteFile(this.m_recordTargetFile);
                            }
                            catch (Exception ex)
                            {
                                log.Warning(string.Format("AudioRecordingDevice WARNING: Could not delete temp file '{0}'\nException-Type: {1}\nMessage: {2}", this.m_recordTargetFile.ToString(), ex.GetType().ToString(), ex.Message));
                            }
                        }
                        else
                        {
                            IMusicTracks musicStudioProject = AppInfo.GetProjectAs<IMusicTracks>();
                            if (musicStudioProject == null)
                            {
                                // This still goes through the catch below, while the recorded file
                                // stays on disk, as the localized message tells the user.
                                throw new Exception("Project.Not.IMusicTracks");
                            }

                            List<AddFileInfo> fileList = new List<AddFileInfo>();
                            fileList.Add(new AddFileInfo(m_recordTargetFile));
                            using (Peru.Uri targetFolder = m_recordTargetFile.ParentFolderURI)
                            {
                                musicStudioProject.AddFiles(targetFolder.ToString(), fileList);
                            }
                        }
                    }
                    if (m_device.IsOpened)
                    {
                        this.m_device.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message doubles as the error key, so the internal keys thrown
                // above are matched by string below.
                LastRecordingErrorType = ex.Message;
                log.Exception(ex);

                // Access-denied and missing-file errors are matched by type first. All other
                // errors are matched by message, and unknown messages are shown verbatim inside
                // the general text.
                if (ex is UnauthorizedAccessException)
                {
                    string sErrorMessage = Ash_Lang2.Interop.Lang._(
                        "MusicStudio.AudioRecordingDevice.Error.UnauthorizedAccessException",
                        "Could not record to file '%FILEPATH%', because the access was denied.");
                    LastLocalizedRecordingErrorMessage = sErrorMessage.Replace(
                        "%FILEPATH%",
                        Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                }
                else if (ex is FileNotFoundException)
                {
                    LastLocalizedRecordingErrorMessage = Ash_Lang2.Interop.Lang._(
                        "MusicStudio.AudioRecordingDevice.Error.FileNotFoundException",
                        "Could not record, because a file is missing. Maybe it was deleted or renamed.");
                }
                else
                {
                    switch (ex.Message)
                    {
                        // Both keys mean the device could not be opened, and the message also
                        // names the current MediaAPI.
                        case "AudioInDevice.NotOpen":
                        case "No.AudioFormat":
                            {
                                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                                    "MusicStudio.AudioRecordingDevice.Error.CanNotOpenAudioInDevice.Text",
                                    "Could not open the device '%DEVICENAME%' for recording. Please try another device or API type (not %APINAME%).");
                                sErrorMessage = sErrorMessage.Replace("%DEVICENAME%", Name);
                                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace("%APINAME%", MediaAPI.ToString());
                                break;
                            }
                        case "Invalid.TargetFileUri":
                            {
                                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                                    "MusicStudio.AudioRecordingDevice.Error.InvalidTargetFile.Text",
                                    "Invalid target file '%FILEPATH%'. Please try again using a proper file path.");
                                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace(
                                    "%FILEPATH%",
                                    Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                                break;
                            }
                        case "Project.Not.IMusicTracks":
                            {
                                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                                    "MusicStudio.AudioRecordingDevice.Error.CanNotAddfile.Text",
                                    "Could not add the recorded file '%FILEPATH%'. It won't be displayed in the file list, but the file is available.");
                                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace(
                                    "%FILEPATH%",
                                    Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                                break;
                            }
                        case "Missing.AudioInDevice":
                        case "Missing.RecordingCodec":
                        case "Missing.TargetFileUri":
                        case "No.AudioSource":
                        case "No.TrackConverter":
                        case "Recording.Stopped.Without.UserAbort":
                            {
                                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                                    "MusicStudio.AudioRecordingDevice.Error.InternalError.Text",
                                    "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace("%DEVICENAME%", Name);
                                break;
                            }
                        default:
                            {
                                string sErrorMessage = Ash_Lang2.Interop.Lang._(
                                    "MusicStudio.AudioRecordingDevice.Error.GeneralError.Text",
                                    "An error occurred while recording from device '%DEVICENAME%'. The system returned following error description:\n%ERROR_MESSAGE%");
                                sErrorMessage = sErrorMessage.Replace("%DEVICENAME%", Name);
                                LastLocalizedRecordingErrorMessage = sErrorMessage.Replace("%ERROR_MESSAGE%", ex.Message);
                                break;
                            }
                    }
                }

                // Worker errors reach the caller only through this callback, posted to the UI
                // thread.
                if (this.m_currentRecordingErrorCallback != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(this.m_currentRecordingErrorCallback, this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
                }

                // A device opened before the failure is closed, so it does not keep capturing.
                if (m_device != null && m_device.IsOpened)
                {
                    this.m_device.Close();
                }
            }
            finally
            {
                // Runs after both success and failure: the target URI is disposed, peaks and the
                // callback are cleared, RecordingStopped fires for real recordings, and test mode
                // resets.
                if (this.m_recordTargetFile != null)
                {
                    this.m_recordTargetFile.Dispose();
                }

                this.m_recordTargetFile = null;

                m_volumeBuffer[0] = 0.0;
                m_volumeBuffer[1] = 0.0;

                m_currentRecordingErrorCallback = null;

                if ((!m_bIsInTestMode) && RecordingStopped != null)
                {
                    RecordingStopped(this, new EventArgs());
                }
                m_bIsInTestMode = false;

                // Clearing this ends StopRecording's wait loop and lets a new start proceed.
                this.m_recordingThread = null;
                this.m_bIsWaitingForData = false;

                OnPropertyChanged("IsRecording");
                OnPropertyChanged("IsRecordingPaused");
                OnPropertyChanged("IsCurrentlyRecording");
                OnPropertyChanged("IsWaitingForData");
                OnPropertyChanged("RecordTestButtonText");
                OnPropertyChanged("RecordStartPauseButtonText");

                log.Info("AudioRecordingDevice: Recording worker finally done");
            }
        }

        /// <summary>
        /// Returns false only for a MusicStudioInteropException on a loopback device whose
        /// lowercased message contains both "null" and "not eof", and logs it as ignored; every
        /// other exception returns true.
        /// </summary>
        private bool TrackConverter_OnDoThrowEncoderException(Exception ex)
        {
            if (ex is MusicStudioInteropException &&
                ex.Message.ToLower().Contains("null") &&
                ex.Message.ToLower().Contains("not eof") &&
                this.IsLoopBack)
            {
                log.Info("Loop-back recording ignores: " + ex.Message);
                return false;
            }

            return true;
        }

        private void m_recordingThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            log.Info("AudioRecordingDevice: Recording worker completed");
        }

        /// <summary>
        /// Keeps the conversion going until the abort flag is set; the progress and stream index
        /// are not used.
        /// </summary>
        private bool AudioConvertCallbackFunc(
            double progress,
            int streamIndex)
        {
            return (!this.m_bRecordingAborted);
        }

        /// <summary>
        /// During the CanRecord probe it aborts at once. Otherwise it pushes the position to
        /// RecordSeconds at most every 250 ms and clears the waiting flag on the first position
        /// above 0. It also forwards the position to RecordingProgress and aborts if a handler
        /// returns false. Example: with callbacks every 100 ms, RecordSeconds changes at 0, 300 and
        /// 600 ms.
        /// </summary>
        private bool RecordingCallbackFunc(
            double fPosition)
        {
            if (m_bIsCanRecordTest)
            {
                m_bRecordingAborted = true;
                return false;
            }

            if ((DateTime.Now - m_lastRecSecondsUpdateTime).TotalMilliseconds >= RECORD_SECONDS_UPDATE_TIMEOUT)
            {
                m_lastRecSecondsUpdateTime = DateTime.Now;
                RecordSeconds = fPosition;
            }


            if (m_bIsWaitingForData && fPosition > 0.0)
            {
                m_bIsWaitingForData = false;
                OnPropertyChanged("IsWaitingForData");
                OnPropertyChanged("IsCurrentlyRecording");
            }

            if (RecordingProgress != null &&
                !RecordingProgress(Types.ProgressType.RECORDING, "", fPosition))
            {
                this.m_bRecordingAborted = true;
            }

            return (!this.m_bRecordingAborted);
        }

        /// <summary>
        /// While paused it keeps the recording alive. Otherwise it marks the recording as waiting
        /// for data, reports -1.0 to RecordingProgress, and returns false once the abort flag is
        /// set.
        /// </summary>
        private bool RecordingReadTimeoutCallbackFunc()
        {
            if (m_device != null && m_device.State == AudioDeviceState.PAUSED)
            {
                return true;
            }

            if (!m_bIsWaitingForData)
            {
                m_bIsWaitingForData = true;
                OnPropertyChanged("IsWaitingForData");
                OnPropertyChanged("IsCurrentlyRecording");
            }

            if (RecordingProgress != null &&
                !RecordingProgress(Types.ProgressType.RECORDING, "", -1.0))
            {
                this.m_bRecordingAborted = true;
            }

            return (!m_bRecordingAborted);
        }

        /// <summary>
        /// Keeps the highest left and right levels since the last meter update, publishes them
        /// every 150 ms, then starts a fresh peak window. Example: left levels 0.2, 0.6 and 0.3
        /// within one window publish 0.6. It does nothing during the CanRecord probe.
        /// </summary>
        private void RecordingVolumeCallbackFunc(
                double fLeft,
                double fRight)
        {
            if (this.m_bIsCanRecordTest)
            {
                return;
            }

            m_volumeBuffer[0] = Math.Max(m_volumeBuffer[0], fLeft);
            m_volumeBuffer[1] = Math.Max(m_volumeBuffer[1], fRight);

            if ((DateTime.Now - m_lastRecVolumeUpdateTime).TotalMilliseconds >= VOLUME_UPDATE_TIMEOUT)
            {
                m_lastRecVolumeUpdateTime = DateTime.Now;

                RecordLeftVolume = m_volumeBuffer[0];
                RecordRightVolume = m_volumeBuffer[1];
                m_volumeBuffer[0] = 0.0;
                m_volumeBuffer[1] = 0.0;
            }
        }

        /// <summary>
        /// Sets DontAddFile first, so a running real recording deletes its file instead of adding
        /// it. It then waits for the worker through StopRecording and disposes and drops the
        /// device. A second call finds no worker and no device.
        /// </summary>
        public void Dispose()
        {
            DontAddFile = true;
            this.StopRecording();
            if (this.m_device != null)
            {
                this.m_device.Dispose();
                this.m_device = null;
            }
        }
    }
}
