/*
 * Media information of one file through the Amf2_Mediainfo library: its streams, tags and the
 * format its content really has. The library keeps the file it inspects; the helper remembers the
 * last one, releases it when the next is opened or when UnloadDll is called after an analysis.
 */
using System;
using Amf2_Mediainfo.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public static class MediaInfoHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private static MediaFile lastFile;

        /// <summary>
        /// Null when the file cannot be read.
        /// </summary>
        public static MediaFile GetMediaFileInfo(Peru.Uri file)
        {
            UnloadDll();
            try
            {
                lastFile = new MediaFile(Peru.Pathes.UriToNativePath(file));
            }
            catch (Exception ex)
            {
                log.Info("MediaInfoHelper: cannot read " + file);
                log.Exception(ex);
            }
            return lastFile;
        }

        public static void UnloadDll()
        {
            if (lastFile != null)
            {
                lastFile.Dispose();
                lastFile = null;
            }
        }
    }
}
