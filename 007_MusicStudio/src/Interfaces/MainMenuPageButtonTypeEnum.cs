/*
 * Names every kind of button a main menu page can show, each with a fixed integer value, so code
 * can choose a button by kind.
 */
namespace MusicStudio.Interfaces
{
    public enum MainMenuPageButtonTypeEnum
    {
        /// <summary>
        /// Zero is the default for an unset enum field, so an uninitialised button kind reads as
        /// UNDEFINED.
        /// </summary>
        UNDEFINED = 0,
        RIP_DISC = 1,
        QUICK_RIP_DISC = 2,
        BURN = 3,
        BURN_AUDIO = 4,
        BURN_COPY_AUDIO = 5,
        BURN_MP3 = 6,
        BURN_WMA = 7,
        BURN_MIXED = 8,
        ORGANIZE = 9,
        MODIFY = 10,
        MODIFY_FILE_TAGS = 11,
        MODIFY_CONVERT = 12,
        MODIFY_NORMALIZE = 13,
        MODIFY_ANALYZE = 14,
        MODIFY_EDIT_FILES = 15,
        RECORD = 16,
        RECORD_LOOPBACK = 17,
        RECORD_ALL = 18,
        COVER_EDITOR = 19,
        TRACK_MIXER = 20,
        TRACK_MIXER_NORMAL = 21,
        TRACK_MIXER_ADVANCED = 22,

        VIDEO2MUSIC = 23,
        PLAYLIST_GENERATOR = 24,
        AUDIO_SPLITTER = 25,
        CUT_START_END = 26,

    }
}
