/*
 * Converts either a MusicTrack's source file or a supplied AudioSource into a file encoded with a
 * given codec. Execute checks the inputs, opens or builds the source, describes the output format
 * from the codec, and makes sure the target folder exists. It then encodes into a temp file next
 * to the target and moves that file onto the target. Progress goes through a callback that
 * defaults to AudioConvertCallbackFunc; that method updates the track, raises Progress, and stops
 * the encoder once Aborted is set. A finally block releases the encoder, the output, any source
 * created here and the temp file on every path.
 */
using System;
using System.Linq;
using MusicStudio.Interop.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using Peru.Interop.FileSystem;

namespace MusicStudio.Classes
{
    /// <summary>
    /// converts between different formats
    /// </summary>
    public class TrackConverter
    {
        #region Delegates
        /// <summary>
        /// signature of the handler for the event <code>OnDoThrowEncoderException</code>.
        /// <param name="ex"> the exception thrown by the <code>AudioEncoder</code> class</param>
        /// <returns>return <code>true</code> if the exception should be thrown again or <code>false</code> otherwise.</returns>
        /// </summary>
        public delegate bool OnDoThrowEncoderExceptionHandler(Exception ex);
        #endregion Delegates

        #region Events
        /// <summary>
        /// progress event called while conversion job is running.
        /// </summary>
        public event Types.ProgressHandler Progress;
        /// <summary>
        /// event called whenever an exception is thrown by the <code>AudioEncoder</code> class.
        /// </summary>
        public event OnDoThrowEncoderExceptionHandler OnDoThrowEncoderException;
        #endregion Events

        #region Fields
        /// <summary>
        /// Exactly one of track and source is set, depending on which constructor was used.
        /// </summary>
        private MusicTrack track = null;
        //shared track source
        private AudioSource source = null;
        //filename of the convert target file
        private Peru.Uri targetURI = null;
        //if this is a temp file then true else its false
        private bool tempFile = false;
        private bool aborted = false;
        private ICodec codec = null;
        //progress callback function
        private AudioEncoder.AudioEncoderCallback progressCallback = null;
        #endregion Fields

        #region Lifecycle
        public TrackConverter(MusicTrack track, ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            Aborted = false;
            this.track = track;
            init(codec, targetURI, tempFile);
        }//TrackConverter

        public TrackConverter(AudioSource source, ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            Aborted = false;
            this.source = source;
            init(codec, targetURI, tempFile);
        }//TrackConverter

        private void init(ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            this.targetURI = targetURI;
            this.tempFile = tempFile;
            this.codec = codec;
            // For a temp-file result, the track's TempSourceURI points at the target before any
            // conversion runs. A converter built from a source has no track and skips this.
            if (tempFile && (track != null))
            {
                track.TempSourceURI = this.targetURI;
            }
        }//init
        #endregion Lifecycle

        #region Public Methods
        /// <summary>
        /// Convert MusicTrack into an audio file with the given codec in the targeted directory.
        /// Do not forget to set the progress callback otherwise you won't see the convert progress.
        /// </summary>
        public void Execute()
        {
            // Checks the inputs before creating anything: the target must be a non-empty file
            // path. A converter without a source also needs a track whose SourceURI names a file.
            if ((targetURI == null) || (targetURI.IsEmpty))
            {
                throw new ArgumentException("Missing target file path.");
            }
            if (targetURI.IsFolder)
            {
                throw new ArgumentException("Target path is not a file path.");
            }
            if (source == null)
            {
                if ((track == null) || (track.SourceURI == null) || track.SourceURI.IsEmpty || track.SourceURI.IsFolder)
                {
                    throw new ArgumentException("Missing track or track source URI.");
                }
            }

            // Encoding writes to a temp name derived from the target, and the file is moved over
            // the target only at the end. If encoding throws, the target is not touched.
            Peru.Uri tempFilename = Utils.getTempFileUri(targetURI);
            if (tempFilename == null)
            {
                throw new Exception(String.Format("Could not create temp file name for '{0}'", Utils.PeruUriToString(targetURI)));
            }

            bool localOpen = false;
            AudioFormat output = null;
            AudioEncoder converter = null;
            try
            {
                // A source built here from the track belongs to this call (localOpen) and is
                // disposed at the end. A source passed to the constructor is never disposed here.
                if ((source == null) && (track != null))
                {
                    source = Utils.CreateAudioSourceFromMusicTrack(track, codec, true);
                    localOpen = true;
                }
                // The error is chosen by cause: no track source URI, a source file missing on
                // disk, or a file that exists but could not be opened.
                if ((source == null) || (!source.IsOk))
                {
                    if ((track == null) || (track.SourceURI == null))
                    {
                        throw new Exception("Could not create AudioSource.");
                    }
                    else
                    {
                        if (!Peru.System.FileExists(track.SourceURI))
                        {
                            throw new System.IO.FileNotFoundException("The file '" + Utils.PeruUriToString(track.SourceURI) + "' is missing.");
                        }
                        else
                        {
                            throw new Exception("Could not create AudioSource for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                        }
                    }
                }
                // Captured before encoding: afterwards the source is closed only if it was not
                // open at this point, so an already open source is left as it was.
                bool isOpen = source.IsOpened;

                // The codec gives bit rates in kbit/s and the output format takes bit/s, so a
                // nominal rate of 320 becomes 320000.
                output = new AudioFormat(
                    tempFilename,
                    codec.SampleRate,
                    codec.Channels,
                    codec.BytesPerSample,
                    codec.AudioQuality,
                    codec.KBitRateNominal * 1000,
                    codec.KBitRateMin * 1000,
                    codec.KBitRateMax * 1000
                    );
                if ((output == null) || (!output.IsOk))
                {
                    if ((track != null) && (track.SourceURI != null))
                    {
                        log.Error("could not create audio format from source: " + Utils.PeruUriToString(track.SourceURI));
                    }
                    if (tempFilename != null)
                    {
                        log.Error("could not create audio format to dest: " + tempFilename.ToString());
                    }
                    if ((track != null) && (track.SourceURI != null))
                    {
                        throw new Exception("Could not find target AudioFormat for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                    }
                    else
                    {
                        throw new Exception("Could not find target AudioFormat.");
                    }
                }

                // Unless a callback was set through ConvertCallback, AudioConvertCallbackFunc
                // reports progress to the track and to the Progress event.
                if (progressCallback == null)
                    progressCallback = AudioConvertCallbackFunc;

                // Creates the target folder when it is missing and throws if it still does not
                // exist afterwards. The parent URI is disposed once the check passes.
                Peru.Uri parent = targetURI.ParentFolderURI;
                if ((parent != null) && (parent.IsFolder))
                {
                    if (!Peru.System.FolderExists(parent))
                    {
                        Peru.System.CreateFolder(parent, false);
                        if (!Peru.System.FolderExists(parent))
                        {
                            throw new UnauthorizedAccessException(String.Format("Could not create target directory '{0}'", Utils.PeruUriToString(parent)));
                        }
                    }
                }
                if (parent != null)
                    parent.Dispose();
                parent = null;

                // convert audio file into adav format
                try
                {
                    converter = new AudioEncoder(source, output);
                    converter.Callback = progressCallback;
                    converter.Encode();
                    converter.Callback = null;
                    converter.Dispose();
                    converter = null;
                }
                catch (Exception ex)
                {
                    // With no handler, or when the handler returns true, the exception propagates
                    // and the finally blocks remove the temp file. When it returns false, the
                    // method goes on to close the output and move whatever was written onto the
                    // target.
                    if ((OnDoThrowEncoderException == null) || (OnDoThrowEncoderException.Invoke(ex)))
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs when Encode threw before the converter was cleared, so the encoder is
                    // detached from the callback and disposed on that path as well.
                    if (converter != null)
                    {
                        converter.Callback = null;
                        converter.Dispose();
                    }
                    converter = null;
                }

                //close Open because it gives exception if we try to re-open it
                if (output.IsOpened)
                    output.Close();

                //needed, otherwise AudioSource crashes in DisposeInstance method
                output.Dispose();
                output = null;

                if (!isOpen)
                    source.Close();

                if (localOpen && source != null)
                    source.Dispose();
                // The field is cleared whether or not the source was created here. A second
                // Execute on a converter built from an AudioSource then finds neither source nor
                // track and throws ArgumentException.
                source = null;
                // copy to target directory
                Peru.System.MoveFile(tempFilename, targetURI, true);
            }
            finally
            {
                // Cleanup for every exit, including exceptions: releases whatever was not released
                // above and deletes the temp file if it is still there, as after a failed encode.
                // A failed delete is ignored.
                if (converter != null)
                {
                    converter.Callback = null;
                    converter.Dispose();
                }
                converter = null;
                if (output != null)
                {
                    output.Dispose();
                }
                output = null;
                // Only a source created from the track is disposed here; a caller's source stays
                // alive.
                if (localOpen && source != null)
                {
                    source.Dispose();
                    source = null;
                }
                if (tempFilename != null)
                {
                    try
                    {
                        if (Peru.System.FileExists(tempFilename))
                            Peru.System.DeleteFile(tempFilename);
                    }
                    catch (Exception) { }
                    tempFilename.Dispose();
                }
                tempFilename = null;
                // Because the callback is cleared, one set through ConvertCallback lasts for a
                // single Execute. The next run falls back to AudioConvertCallbackFunc unless the
                // callback is set again.
                if (progressCallback != null)
                    progressCallback = null;
                // Forces a full collection and waits for pending finalizers before returning.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }//Execute
        #endregion Public Methods

        #region Properties
        /// <summary>
        /// Must be set before Execute to take effect; Execute clears it when it finishes.
        /// </summary>
        public AudioEncoder.AudioEncoderCallback ConvertCallback { get { return progressCallback; } set { progressCallback = value; } }

        /// <summary>
        ///  progress function called by <a href="AudioEncoder.html#_top">AudioEncoder</a>;
        ///  updates the progress of the track and raises the progress event.
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="streamIndex"></param>
        /// <returns>false if the conversion should be aborted</returns>
        public bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            // Progress is written to the track and raised through the Progress event only for
            // converters built from a track. A converter built from a source only answers the
            // abort check.
            if (track != null)
            {
                track.Progress = progress;
                string s = Ash_Lang2.Interop.Lang._("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                s = s.Replace("%TRACKNAME%", track.Filename);
                track.ProgressText = s;
                if (Progress != null)
                {
                    Progress(Types.ProgressType.CONVERTING, s, progress);
                }
            }
            // Once Aborted is set, the next call returns false and the encoder stops.
            return !Aborted;
        }//AudioConvertCallbackFunc

        /// <summary>
        /// set this property = true to abort the conversion process
        /// </summary>
        public bool Aborted { get { return aborted; } set { aborted = value; } }
        /// <summary>
        /// Null for a converter built from an AudioSource.
        /// </summary>
        public MusicTrack Track { get { return track; } }
        #endregion Properties

        #region Fields
        /// <summary>
        /// One logger shared by all converters, used when the output format cannot be built.
        /// </summary>
        private static Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        #endregion Fields
    }//TrackConverter
}
