/*
 * Small helpers shared across the program: the main-menu settings and their "new" markers,
 * copies of Peru URIs, the URIs of CD tracks and tolerant comparison of times.
 */
using System;
using MusicStudio.Interfaces;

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
        /// The URI of CD track n (from 1) on the drive: &lt;drive&gt;/Track01.cda, ...; the audio
        /// engine reads the track through it.
        /// </summary>
        public static Peru.Uri makeTrackURI(Peru.Uri driveUri, int trackNumber)
        {
            return new Peru.Uri(driveUri.ToString() + "Track" + trackNumber.ToString("00") + ".cda");
        }

        public static bool IsDoubleEqual(double a, double b, double epsilon = 1e-5)
        {
            return Math.Abs(a - b) <= epsilon;
        }
    }
}
