/*
 * Holds the string keys and numeric limits the rest of the program looks up: help-topic
 * identifiers for each wizard page and dialog, names of stored settings, and bounds for cover
 * images and pitch changes. All members are static readonly rather than const, so other code reads
 * the values at run time instead of copying them in at build time. Some setting names are
 * templates with %PROJECTID%, %CODECID% or %SETTING% tokens, and the plain names grouped beneath a
 * template fit its %SETTING% slot. The strings act as keys, so editing a value cuts off anything
 * already stored or linked under the old string.
 */
using System;

namespace MusicStudio
{
    /// <summary>
    /// Instances carry nothing, because every member is static, so the class is only read through
    /// its type name.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// The value has no leading dot, unlike playlist FileExtension values such as ".cue", so a
        /// caller that joins it to a file name has to add the separator itself.
        /// </summary>
        public static readonly string MusicStudioTempExtension = "mstemp";

        #region helppages
        /// <summary>
        /// Each help key is the musicstudio_ prefix followed by a lower-cased page or dialog name.
        /// A page assigns one to its HelpTopic, as AnalyzeFilesPage does with
        /// HelpTopic_AnalyzeFilesPage.
        /// </summary>
        public static readonly string HelpTopic_UninstallInstructions = "musicstudio_uninstallinstructions";
        public static readonly string HelpTopic_BurnSelectionPage = "musicstudio_burnselectionpage";
        public static readonly string HelpTopic_EditTracksPage = "musicstudio_edittrackspage";
        public static readonly string HelpTopic_ModifyPage = "musicstudio_modifypage";
        public static readonly string HelpTopic_OutputSelectionPage = "musicstudio_outputselectionpage";
        /// <summary>
        /// The value is musicstudio_outputfilepage, while HelpTopic_OutputFilePage on the next line
        /// maps to musicstudio_newoutputfilepage, so choose by the key string wanted rather than by
        /// the field name.
        /// </summary>
        public static readonly string HelpTopic_OutputPage = "musicstudio_outputfilepage";
        public static readonly string HelpTopic_OutputFilePage = "musicstudio_newoutputfilepage";
        public static readonly string HelpTopic_OutputFolderPage = "musicstudio_outputfolderpage";
        public static readonly string HelpTopic_ProgressPage = "musicstudio_progresspage";
        public static readonly string HelpTopic_SelectAudioInputDevicePage = "musicstudio_selectaudioinputdevicepage";
        public static readonly string HelpTopic_RecordPage = "musicstudio_recordpage";
        public static readonly string HelpTopic_ResultPage = "musicstudio_resultpage";
        public static readonly string HelpTopic_SelectFilesPage = "musicstudio_selectfilespage";
        public static readonly string HelpTopic_CodecPage = "musicstudio_codecpage";
        public static readonly string HelpTopic_DriveSelectionPage = "musicstudio_driveselectionpage";
        public static readonly string HelpTopic_MainMenuPage = "musicstudio_mainmenupage";

        public static readonly string HelpTopic_RipAudioCDPage = "musicstudio_ripaudiocdpage";
        public static readonly string HelpTopic_AnalyzeFilesPage = "musicstudio_analyzefilespage";
        public static readonly string HelpTopic_PlaylistFormatPage = "musicstudio_playlistformatpage";
        public static readonly string HelpTopic_CutRoomEditorPage = "musicstudio_cutroomeditorpage";
        public static readonly string HelpTopic_ServiceMenuPage = "musicstudio_servicemenupage";
        public static readonly string HelpTopic_EqualizerDialog = "musicstudio_equalizerdialog";
        public static readonly string HelpTopic_ChangeSpeedDialog = "musicstudio_changespeeddialog";
        public static readonly string HelpTopic_ChangeTempoDialog = "musicstudio_changetempodialog";
        public static readonly string HelpTopic_ChangePitchDialog = "musicstudio_changepitchdialog";
        public static readonly string HelpTopic_CutStartEndEditorPage = "musicstudio_cutstartendeditorpage";

        public static readonly string HelpTopic_DragDropCoverSearchDialog = "musicstudio_dragdropcoversearchdialog";
        public static readonly string HelpTopic_ResetAudioCdInformationDialog = "musicstudio_resetaudiocdinformationdialog";
        #endregion

        #region registry

        // General MusicStudio
        public static readonly string Registry_LanguageId = "langID";
        /// <summary>
        /// Dotted names record last-used paths per page, and the value rather than the field name
        /// is what is stored; for example, the cover-image entry is
        /// pages.editor.coverimge.openfilepath.
        /// </summary>
        public static readonly string Registry_Pages_Editor_EditTracks_SaveProjectPath = "pages.editor.edittracks.saveprojectpath";
        public static readonly string Registry_Pages_Editor_EditTracks_OpenFilePath = "pages.editor.edittracks.openfilepath";
        public static readonly string Registry_Pages_SelectFilesPage_OpenFilePath = "pages.editor.selectfilespage.openfilepath";
        public static readonly string Registry_Pages_CoverImage_OpenFilePath = "pages.editor.coverimge.openfilepath";
        public static readonly string Registry_MainWindowX = "MainWindowX";
        public static readonly string Registry_MainWindowY = "MainWindowY";
        public static readonly string Registry_MainWindowHeight = "MainWindowHeight";
        public static readonly string Registry_MainWindowWidth = "MainWindowWidth";
        public static readonly string Registry_MainWindowMaximized = "MainWindowMaximized";
        public static readonly string Registry_Theme = "Theme";

        // Normalize
        public static readonly string Registry_Normalize_TargetVolumeDB = "TargetVolumeDB";

        // Cut room
        public static readonly string Registry_CutRoom_AutoCutLength = "AutoCutLength";
        public static readonly string Registry_CutRoom_AutoCutVolLevel = "AutoCutVolLevel";

        // Codec settings
        public static readonly string Registry_Codec_Settings = "%PROJECTID%.codecs.%CODECID%.%SETTING%";
        /// <summary>
        /// These fill the %SETTING% token of Registry_Codec_Settings. For example, SampleRate turns
        /// the template into %PROJECTID%.codecs.%CODECID%.SampleRate, which still needs the project
        /// and codec tokens filled.
        /// </summary>
        public static readonly string Registry_Codec_Setting_Channels = "Channels";
        public static readonly string Registry_Codec_Setting_KBitRateNominal = "KBitRateNominal";
        public static readonly string Registry_Codec_Setting_SampleRate = "SampleRate";
        public static readonly string Registry_Codec_Setting_BytesPerSample = "BytesPerSample";
        public static readonly string Registry_Codec_Setting_AudioQuality = "AudioQuality";

        /// <summary>
        /// This shares the %PROJECTID%.codecs prefix with the per-codec settings but has neither a
        /// %CODECID% nor a %SETTING% token, so it yields a single name per project that sits beside
        /// the codec entries rather than inside them.
        /// </summary>
        public static readonly string Registry_Codec_Selected = "%PROJECTID%.codecs.selectedId";

        // Output Settings
        public static readonly string Registry_Output_Settings = "%PROJECTID%.output.%SETTING%";
        /// <summary>
        /// These fill the %SETTING% token of Registry_Output_Settings; for example,
        /// PlaylistExtension yields %PROJECTID%.output.PlaylistExtension.
        /// </summary>
        public static readonly string Registry_Output_Setting_Format = "FileFormat";
        public static readonly string Registry_Output_Setting_Filename = "Filename";
        public static readonly string Registry_Output_Setting_CustomFormat = "CustomFormat";
        public static readonly string Registry_Output_Setting_CustomFolder = "CustomFolder";
        public static readonly string Registry_Output_Setting_CustomFolderUsed = "CustomFolderUsed";
        public static readonly string Registry_Output_Setting_Path = "Path";
        public static readonly string Registry_Output_Setting_CreateSubfolder = "CreateSubfolder";
        public static readonly string Registry_Output_Setting_DoCreatePlaylist = "DoCreatePlaylist";
        public static readonly string Registry_Output_Setting_PlaylistFileName = "PlaylistFileName";
        public static readonly string Registry_Output_Setting_PlaylistExtension = "PlaylistExtension";

        // Track Mixer Settings
        public static readonly string Registry_TrackMixer_Setting_AdjustTrackSpeeds = "AdjustTrackSpeeds";
        public static readonly string Registry_TrackMixer_Setting_UseRecommendedTrackTimes = "RecommendedTrackTimes";
        public static readonly string Registry_TrackMixer_Setting_DoCreateCueSheet = "DoCreateCueSheet";
        public static readonly string Registry_TrackMixer_Setting_FadeDuration = "FadeDuration";

        // Drive Settings
        public static readonly string Registry_Drive_Settings = "%PROJECTID%.drive.%SETTING%";
        /// <summary>
        /// These fill the %SETTING% token of Registry_Drive_Settings; for example, SelectedSource
        /// gives %PROJECTID%.drive.SelectedSource.
        /// </summary>
        public static readonly string Registry_Drive_Setting_SelectedSource = "SelectedSource";
        public static readonly string Registry_Drive_Setting_SelectedTarget = "SelectedTarget";
        public static readonly string Registry_Drive_Setting_EjectDiscIfFinished = "EjectDiscIfFinished";
        public static readonly string Registry_Drive_Setting_ExtendedSearch = "drive.ExtendedSearch";

        // Auto Cut
        public static readonly string Registry_Audio_Splitter_AutoCut = "AutoCut";
        //Version Info & update
        public static readonly string Registry_Version = "Version";

        // Submenu
        public static readonly string Registry_SubStore_MainMenu = "MainMenu";

        // NewMarker Dialog - Display a feedback button or not
        public static readonly string Registry_DisplayNewMarker_Entry = "DisplayNewMarker.%SETTING%";
        /// <summary>
        /// This fills the %SETTING% token of Registry_DisplayNewMarker_Entry and gives the stored
        /// name DisplayNewMarker.FeebackButton.
        /// </summary>
        public static readonly string Registry_NewMarker_FeedbackButton = "FeebackButton";

        // ShowMessage - do not display message
        public static readonly string Registry_ShowMessage_ID = "ShowMessage.";
        /// <summary>
        /// Both names are built by concatenation, so this one is ShowMessage.WarnMinResolution.
        /// Static field initializers run in source order, so Registry_ShowMessage_ID must stay
        /// declared above these two; otherwise they would see null and become just
        /// WarnMinResolution and DeleteTracks.
        /// </summary>
        public static readonly string Registry_ShowMessage_WarnMinResolution = Registry_ShowMessage_ID + "WarnMinResolution";
        public static readonly string Registry_ShowMessage_DeleteTracks = Registry_ShowMessage_ID + "DeleteTracks";

        // Recording - Show audio output loopback
        public static readonly string Registry_Recording_ShowLoopBackInRecording = "ShowLoopBackInRecording";
        public static readonly string Registry_Recording_Selected_MediaApi = "SelectedMediaApi";
        public static readonly string Registry_Recording_Selected_Device = "SelectedDevice";

        // CoverSearcherDialog - StayOnTop
        public static readonly string Registry_CoverSearcher_SubStore = "coversearcher";
        public static readonly string Registry_CoverSearcher_StayOnTop = "stayontop";

        // ResetCDInformation - Checkbox for deletion information
        public static readonly string Registry_ResetCDInformation_SelectedTracks = "ResetSelectedTracks";
        public static readonly string Registry_ResetCDInformation_CdInfo = "ResetCdInformation";
        public static readonly string Registry_ResetCDInformation_CoverImage = "ResetCoverImage";

        #endregion

        #region content
        // Maximum cover sizes
        public static readonly int MAX_TAG_LOADED_COVER_SIZE = 128; // if the cover image is larger, scale it down to this size
        /// <summary>
        /// Covers loaded online may stay twice as large as covers read from file tags, 256 against
        /// 128, before they are scaled down.
        /// </summary>
        public static readonly int MAX_ONLINE_LOADED_COVER_SIZE = 256; // if the cover image is larger, scale it down to this size

        /// <summary>
        /// Pitch factors are limited to the range 0.5 to 2.0. The two bounds are reciprocals, so
        /// the range allows the same ratio downward as upward.
        /// </summary>
        public static readonly double MAX_ALLOWED_PITCH_FACTOR = 2.0;
        public static readonly double MIN_ALLOWED_PITCH_FACTOR = 0.5;
        #endregion
    }
}
