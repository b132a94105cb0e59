/*
 * Small helpers shared across the program: the main-menu settings and their "new" markers,
 * conversions and copies of Peru URIs, the URIs of CD tracks, temp names, audio sources for tracks,
 * progress of a list of items, searches in the WPF element trees and tolerant comparison of numbers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public static class Utils
    {
        /// <summary>
        /// The name of the "new feature" marker of a main-menu button, e.g. DisplayNewMarker.RIP_DISC.
        /// </summary>
        public static string GetMainMenuButtonTypeRegistryName(MainMenuPageButtonTypeEnum buttonType)
        {
            return Constants.Registry_DisplayNewMarker_Entry.Replace("%SETTING%", buttonType.ToString());
        }

        /// <summary>
        /// Whether the main-menu marker of that name (see GetMainMenuButtonTypeRegistryName) asks to
        /// show "New"; false without a store.
        /// </summary>
        public static bool IsNewMarkerShown(string sMarkerName)
        {
            using (Peru.ValueStore mainMenuStore = AppInfo.openSubValueStore(Constants.Registry_SubStore_MainMenu))
            {
                return mainMenuStore != null && mainMenuStore.LoadBool(sMarkerName, false);
            }
        }

        /// <summary>
        /// The feature was used: its "New" marker is not shown again.
        /// </summary>
        public static void ClearNewMarker(string sMarkerName)
        {
            using (Peru.ValueStore mainMenuStore = AppInfo.openSubValueStore(Constants.Registry_SubStore_MainMenu))
            {
                mainMenuStore?.StoreBool(sMarkerName, false);
            }
        }

        /// <summary>
        /// An independent copy of the URI; null stays null.
        /// </summary>
        public static Peru.Uri ClonePeruUri(Peru.Uri uri)
        {
            return uri == null ? null : new Peru.Uri(uri.ToString());
        }

        /// <summary>
        /// A native path or URI text as a Peru URI; null or "" gives an empty URI.
        /// </summary>
        public static Peru.Uri PeruUriFromString(string sPathOrUri)
        {
            return Peru.Pathes.NativePathToUri(sPathOrUri ?? "");
        }

        /// <summary>
        /// The URI text; "" for null.
        /// </summary>
        public static string PeruUriToString(Peru.Uri uri)
        {
            return uri == null ? "" : uri.ToString();
        }

        /// <summary>
        /// The native path, for messages; "" for null. The two flags of the callers change nothing
        /// in this form.
        /// </summary>
        public static string PeruUriToDisplayPath(Peru.Uri uri, bool bFlag1, bool bFlag2)
        {
            return uri == null ? "" : Peru.Pathes.UriToNativePath(uri);
        }

        /// <summary>
        /// An unused name beside the target that keeps its extension (the encoder is chosen by it),
        /// e.g. "song.mstemp.mp3", "song.mstemp2.mp3"; null without a target.
        /// </summary>
        public static Peru.Uri getTempFileUri(Peru.Uri target)
        {
            if (target == null || target.IsEmpty)
                return null;
            string path = Peru.Pathes.UriToNativePath(target);
            string extension = Path.GetExtension(path);
            string stem = path.Substring(0, path.Length - extension.Length) + "." + Constants.MusicStudioTempExtension;
            string temp = stem + extension;
            for (int n = 2; File.Exists(temp); n++)
                temp = stem + n + extension;
            return Peru.Pathes.NativePathToUri(temp);
        }

        /// <summary>
        /// The URI of CD track n (from 1) on the drive: &lt;drive&gt;/Track01.cda, ...; the audio
        /// engine reads the track through it.
        /// </summary>
        public static Peru.Uri makeTrackURI(Peru.Uri driveUri, int trackNumber)
        {
            return new Peru.Uri(driveUri.ToString() + "Track" + trackNumber.ToString("00") + ".cda");
        }

        public static MusicStudio.Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(MusicTrack track, ICodec codec, bool bPrepareSamples)
        {
            return CreateAudioSourceFromMusicTrack(track, codec.SampleRate, codec.Channels, codec.BytesPerSample, bPrepareSamples);
        }

        /// <summary>
        /// The track's source in the given format; a segment of the file (SourceStartTime,
        /// SourceDuration) is read through a track XML with one track. Not IsOk when it cannot be
        /// read.
        /// </summary>
        public static MusicStudio.Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(MusicTrack track, int nSampleRate, int nChannels, int nBytesPerSample, bool bPrepareSamples)
        {
            if (track.SourceStartTime <= 0.0 && track.SourceDuration <= 0.0)
                return new MusicStudio.Interop.Classes.AudioSource(track.SourceURI, nSampleRate, nChannels, nBytesPerSample, bPrepareSamples);

            double fEnd = track.SourceDuration > 0.0 ? track.SourceStartTime + track.SourceDuration : double.MaxValue;
            if (fEnd == double.MaxValue)
            {
                using (AudioSource whole = new AudioSource(track.SourceURI, nSampleRate, nChannels, nBytesPerSample, false))
                    fEnd = whole.Duration;
            }
            string xml = string.Format(CultureInfo.InvariantCulture,
                "<MusicStudio Version=\"4\"><Tracks><Track><TrackStart>0</TrackStart><SourceStartTime>{0}</SourceStartTime><SourceEndTime>{1}</SourceEndTime><Uri>{2}</Uri></Track></Tracks></MusicStudio>",
                track.SourceStartTime, fEnd, System.Security.SecurityElement.Escape(track.SourceURI.ToString()));
            return new MusicStudio.Interop.Classes.AudioSource(xml, nSampleRate, nChannels, nBytesPerSample);
        }

        /// <summary>
        /// Progress of a whole list when item index (from 0) is done by fraction, 0 to 1; e.g. half
        /// of the second of four items is 0.375.
        /// </summary>
        public static double calculateAllProgress(double fFraction, int nIndex, int nCount)
        {
            if (nCount <= 0)
                return fFraction;
            return Clamp((Math.Max(nIndex, 0) + fFraction) / nCount, 0.0, 1.0);
        }

        /// <summary>
        /// Whether the text holds characters below 0x20 (line breaks allowed on request).
        /// </summary>
        public static bool StringContainsControlCharacters(string s, bool bAllowLineBreaks = false)
        {
            return s != null && s.Any(c => c < 0x20 && !(bAllowLineBreaks && (c == '\r' || c == '\n')));
        }

        /// <summary>
        /// "sub/format"; the format alone without a subfolder.
        /// </summary>
        public static string CombineSubFolderAndFileFormatToSubPath(string sSubFolder, string sFileFormat)
        {
            if (string.IsNullOrEmpty(sSubFolder))
                return sFileFormat;
            return sSubFolder.TrimEnd('/', '\\') + "/" + sFileFormat;
        }

        /// <summary>
        /// For the log; "none" without a codec.
        /// </summary>
        public static string printCodec(ICodec codec)
        {
            return codec == null ? "none" : codec.ToString(", ");
        }

        /// <summary>
        /// The nearest T from start (itself included) upwards, in the visual tree or, with false,
        /// in the logical tree (each falling back to the other where it has no parent); null when
        /// there is none.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject start, bool bUseVisualTreeHelper = true) where T : DependencyObject
        {
            DependencyObject current = start;
            while (current != null && !(current is T))
            {
                DependencyObject visualParent = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : null;
                current = bUseVisualTreeHelper ? visualParent ?? LogicalTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current) ?? visualParent;
            }
            return current as T;
        }

        /// <summary>
        /// The T holding the element hit at point p of within; null when none is hit.
        /// </summary>
        public static T GetItemAtPosition<T>(Visual within, Point p, bool bFlag) where T : DependencyObject
        {
            HitTestResult hit = VisualTreeHelper.HitTest(within, p);
            return hit == null ? null : FindAnchestor<T>(hit.VisualHit);
        }

        public static bool IsDoubleEqual(double a, double b, double epsilon = 1e-5)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// min when max lies below min.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            if (max < min)
                return min;
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
