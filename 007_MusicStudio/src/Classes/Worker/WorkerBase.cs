/*
 * Base of the workers the progress page runs. Execute runs DoExecute on the calling thread and
 * records an exception as the last error (with a message for the user and a log line), rethrowing
 * it when DoThrowExceptionsOnExecute. Progress and questions go to the listeners on the executing
 * thread; without a listener progress goes nowhere and every question is answered "continue".
 * Aborted may be set from any thread; workers poll it between items. renderTrackXml encodes a
 * track XML, as the rendering workers need it.
 */
using System;
using System.Collections.Generic;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes.Worker
{
    public abstract class WorkerBase : IWorker
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private volatile bool aborted;

        public event Types.ProgressHandler Progress;
        public event Types.WorkerContinueWarningHandler OnAskForContinue;

        protected WorkerBase()
        {
            DoThrowExceptionsOnExecute = true;
            LogFileContent = "";
            DoneFiles = new List<string>();
            FailedFiles = new List<string>();
        }

        /// <summary>
        /// The job; throws on fatal errors.
        /// </summary>
        protected abstract void DoExecute();

        public void Execute()
        {
            try
            {
                DoExecute();
            }
            catch (Exception e)
            {
                LastError = e;
                if (string.IsNullOrEmpty(LastErrorUserMessage))
                    LastErrorUserMessage = e.Message;
                LogFileContent += e.Message + Environment.NewLine;
                NumLoggedErrors++;
                log.Error(GetType().Name + " failed: " + e.Message);
                log.Exception(e);
                if (DoThrowExceptionsOnExecute)
                    throw;
            }
        }

        public bool DoThrowExceptionsOnExecute { get; set; }

        /// <summary>
        /// An abort is no error: LastError stays as it is.
        /// </summary>
        public virtual bool Aborted
        {
            get { return aborted; }
            set { aborted = value; }
        }

        protected bool HasProgressListener()
        {
            return Progress != null;
        }

        /// <summary>
        /// progress is the share of the whole job done, 0 to 1; the answer is true without a
        /// listener.
        /// </summary>
        protected bool fireProgress(Types.ProgressType type, string text, double progress)
        {
            Types.ProgressHandler handler = Progress;
            return handler == null || handler(type, text, progress);
        }

        /// <summary>
        /// With bLog the message is logged as an error first. True (go on) when nobody listens.
        /// </summary>
        protected bool DoAskForContinue(string message, int nSecondsToAutoContinue, bool bLog)
        {
            if (bLog)
            {
                LogFileContent += message + Environment.NewLine;
                NumLoggedErrors++;
            }
            Types.WorkerContinueWarningHandler handler = OnAskForContinue;
            return handler == null || handler(message, nSecondsToAutoContinue);
        }

        /// <summary>
        /// Renders one track XML with the codec to folder/sFilename plus the codec's extension
        /// (made unique) and returns the file, or null after an abort (the partial file is
        /// deleted). Progress of the given type, its text naming the file at %FILENAME%, runs over
        /// the nIndex-th of nCount equal shares.
        /// </summary>
        protected Peru.Uri renderTrackXml(string sTrackXml, ICodec codec, Peru.Uri folder, string sFilename, Types.ProgressType progressType, string sProgressText, int nIndex, int nCount)
        {
            if (codec == null)
            {
                throw new ArgumentException(GetType().Name + " - codec = null");
            }
            string sName = sFilename + codec.FileExtension[0];
            Peru.Uri target = FilenameGenerator.GenerateTargetUri(folder, sName, true);
            string sText = sProgressText.Replace("%FILENAME%", sName);
            log.Info(GetType().Name + " - rendering " + target.ToString());

            using (AudioSource source = new AudioSource(sTrackXml, codec.SampleRate, codec.Channels, codec.BytesPerSample))
            {
                if (!source.IsOk)
                {
                    throw new Exception(Ash_Lang2.Interop.Lang._("MusicStudio.WorkerBase.Error.Source", "The audio of the files could not be read."));
                }
                TrackConverter converter = new TrackConverter(source, codec, target, false);
                converter.ConvertCallback = (progress, streamIndex) =>
                {
                    fireProgress(progressType, sText, Utils.calculateAllProgress(progress, nIndex, nCount));
                    return !Aborted;
                };
                converter.Execute();
            }

            if (Aborted)
            {
                if (Peru.System.FileExists(target))
                {
                    Peru.System.DeleteFile(target);
                }
                target.Dispose();
                return null;
            }
            DoneFiles.Add(target.ToString());
            return target;
        }

        public Exception LastError { get; set; }
        public string LastErrorUserMessage { get; set; }
        public string LogFileContent { get; set; }
        public int NumLoggedErrors { get; set; }
        /// <summary>
        /// The source URIs of the tracks done and failed.
        /// </summary>
        public List<string> DoneFiles { get; }
        public List<string> FailedFiles { get; }
    }
}
