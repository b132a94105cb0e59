/*
 * Shows a modal tag editor for one track or a batch of tracks, and copies the accepted values back
 * onto the MusicTrack objects. The static UpdateTrack and UpdateMultipleTracks methods build the
 * dialog, apply an EditableTagsEnum mask and load a track. They then show the dialog modally and,
 * only on OK, write the enabled fields back and fire the track's change notification. The mask
 * first sets both the enabled state and the visibility of the controls; SetTrackInfoToDlg then
 * narrows the enabled state to what the file's tag format can hold, and the EditableTags getter
 * reads that state back to decide which fields to write. The dialog also acts as the cover
 * control's search data provider, and lets Delete remove user-defined genres from the shared genre
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using FileTag = MusicStudio.Interop.Classes.FileTag;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using MusicStudio.Classes;
using System.Windows.Input;
using MusicStudio.Interfaces;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for EditFileTagsDialog.xaml
    /// </summary>
    public partial class EditFileTagsDialog : BaseDialog, MusicStudio.Interfaces.ICoverSearchDataProvider
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Bit mask of tag fields, with one control for each single flag; assigning a combined
        /// value to EditableTags both enables and shows those controls.
        /// </summary>
        [Flags]
        public enum EditableTagsEnum
        {
            FLAG_None                   = 0x0000,
            FLAG_TrackNumber            = 0x0001,
            FLAG_TrackTitle             = 0x0002,
            FLAG_TrackAlbum             = 0x0004,
            FLAG_TrackArtist            = 0x0008,
            FLAG_TrackGenre             = 0x0010,
            FLAG_TrackYear              = 0x0020,
            FLAG_TrackCover             = 0x0040,
            FLAG_TrackAlbumArtist       = 0x0080,
            /// <summary>
            /// Covers bits 0x01 to 0x80, from track number through album artist.
            /// </summary>
            FLAG_ALL                    = 0x00FF,
            /// <summary>
            /// 0xF4 = 0x80 + 0x40 + 0x20 + 0x10 + 0x04, that is album artist, cover, year, genre
            /// and album; track number, title and artist are left out and stay per track.
            /// </summary>
            FLAG_MULTIPLE_ALBUM_TRACKS  = 0x00F4,
        };

        #region "Static API"
        /// <summary>
        /// Never offers the save-and-next button, since it passes false and discards the DoOpenNext
        /// value that comes back.
        /// </summary>
        public static bool UpdateTrack(Window owner, ref MusicTrack track, EditableTagsEnum editableValues = EditableTagsEnum.FLAG_ALL, EditableTagsEnum customVisibleValues = EditableTagsEnum.FLAG_None)
        {
            bool bShowNextButton = false;
            return UpdateTrack(owner, ref track, ref bShowNextButton, editableValues, customVisibleValues);
        }

        /// <summary>
        /// bShowNextButton is both input and output: on entry it decides whether the save-and-next
        /// button is added, and on return it holds whether the user chose that button. Returns true
        /// only when the dialog closed with OK; a null track returns false without showing anything
        /// and leaves bShowNextButton unchanged.
        /// </summary>
        public static bool UpdateTrack(Window owner, ref MusicTrack track, ref bool bShowNextButton, EditableTagsEnum editableValues = EditableTagsEnum.FLAG_ALL, EditableTagsEnum customVisibleValues = EditableTagsEnum.FLAG_None)
        {
            if (track == null)
            {
                return false;
            }

            EditFileTagsDialog dialog = new EditFileTagsDialog(owner, bShowNextButton);
            dialog.EditableTags = editableValues;
            // Applied after EditableTags, so it can only make extra fields visible and never hides
            // one the mask showed.
            if (customVisibleValues != EditableTagsEnum.FLAG_None)
            {
                dialog.SetCustomValueVisibility(customVisibleValues);
            }
            // Must follow the EditableTags assignment, because loading the track resets each
            // control's enabled state from the file's tag capabilities.
            dialog.SetTrackInfoToDlg(track);

            bool bPressedOk = dialog.HandleShowModal();
            if (bPressedOk)
            {
                // The track is only modified after OK; on cancel it keeps its original values.
                dialog.UpdateTrackFromDlg(track);
            }

            // Read even after cancel; it stays false unless the save-and-next button led to a
            // successful close.
            bShowNextButton = dialog.DoOpenNext;

            return bPressedOk;
        }

        /// <summary>
        /// The first track seeds the dialog, so the starting values and the enabled fields come
        /// from that track's file. On OK every track gets the edited shared fields, while its own
        /// number, title and artist are reloaded into the boxes just before writing, so those come
        /// back unchanged. A null or empty list returns false without showing the dialog.
        /// </summary>
        public static bool UpdateMultipleTracks(Window owner, ref List<MusicTrack> aTracks, EditableTagsEnum editableValues = EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS)
        {
            if ((aTracks == null) || (aTracks.Count <= 0))
            {
                return false;
            }

            EditFileTagsDialog dialog = new EditFileTagsDialog(owner, false);
            dialog.EditableTags = editableValues;
            dialog.SetTrackInfoToDlg(aTracks[0]);

            bool bPressedOk = dialog.HandleShowModal();
            if (bPressedOk)
            {
                foreach (MusicTrack track in aTracks)
                {
                    // Replaces the number, title and artist boxes with this track's own values, so
                    // UpdateTrackFromDlg writes those back as they were while the album-wide
                    // fields keep the edited text.
                    dialog.SetTrackInfoToDlgInMultiMode(track);
                    dialog.UpdateTrackFromDlg(track);
                }
            }

            return bPressedOk;
        }
        #endregion // Static API

        #region "Constructors"
        /// <summary>
        /// Unlike the other constructor, this one sets no owner and does not register the dialog as
        /// the cover search provider.
        /// </summary>
        public EditFileTagsDialog()
        {
            InitializeComponent();
            // The combo box is bound to the shared AppInfo.GenreList object itself, not to a copy.
            TrackGenreBox.ItemsSource = AppInfo.GenreList;
        }

        public EditFileTagsDialog(Window owner, bool bDoShowNextButton = false )
        {
            this.InitializeComponent();

            TrackGenreBox.ItemsSource = AppInfo.GenreList;
            // Lets the cover control query Artist and AlbumName from this dialog.
            TrackCover.CoverSearchDataProvider = this;

            this.Owner = owner;
            DoOpenNext = false;
            m_bDoShowNextButton = bDoShowNextButton;

            log.Info("Created EditFileTagsDialog");
        }
        #endregion // Constructors

        #region "Properties"

        /// <summary>
        /// Set once in the constructor and read when the content is rendered, to decide whether the
        /// save-and-next button is added.
        /// </summary>
        private bool m_bDoShowNextButton;

        /// <summary>
        /// Has no backing field: the getter rebuilds the mask from the controls' IsEnabled flags.
        /// After SetTrackInfoToDlg it therefore reflects the file's capabilities, not the value
        /// last assigned.
        /// </summary>
        public EditableTagsEnum EditableTags
        {
            get
            {
                EditableTagsEnum resultValues = EditableTagsEnum.FLAG_None;
                if (TrackNumberBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackNumber;
                }
                if (TrackTitleBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackTitle;
                }
                if (TrackAlbumBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackAlbum;
                }
                if (TrackArtistBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackArtist;
                }
                if (TrackAlbumArtistBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackAlbumArtist;
                }
                if (TrackGenreBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackGenre;
                }
                if (TrackYearBox.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackYear;
                }
                if (TrackCover.IsEnabled)
                {
                    resultValues |= EditableTagsEnum.FLAG_TrackCover;
                }

                return resultValues;
            }
            // Sets IsEnabled and Visibility together; the cover control is only enabled or
            // disabled here, and its visibility is left as it is.
            set
            {
                // Enable/Disable the controls
                TrackNumberBox.IsEnabled= (value & EditableTagsEnum.FLAG_TrackNumber) != 0;
                TrackTitleBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackTitle) != 0;
                TrackAlbumBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackAlbum) != 0;
                TrackArtistBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackArtist) != 0;
                TrackAlbumArtistBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0;
                TrackGenreBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackGenre) != 0;
                TrackYearBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackYear) != 0;
                TrackCover.IsEnabled = (value & EditableTagsEnum.FLAG_TrackCover) != 0;

                // hide non-editable controls
                TrackNumberBox.Visibility = (value & EditableTagsEnum.FLAG_TrackNumber) != 0 ? Visibility.Visible : Visibility.Collapsed;
                TrackTitleBox.Visibility  = (value & EditableTagsEnum.FLAG_TrackTitle) != 0 ? Visibility.Visible : Visibility.Collapsed;
                TrackAlbumBox.Visibility  = (value & EditableTagsEnum.FLAG_TrackAlbum) != 0 ? Visibility.Visible : Visibility.Collapsed;
                TrackArtistBox.Visibility = (value & EditableTagsEnum.FLAG_TrackArtist) != 0 ? Visibility.Visible : Visibility.Collapsed;
                TrackAlbumArtistBox.Visibility = (value & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0 ? Visibility.Visible : Visibility.Collapsed;
                TrackGenreBox.Visibility  = (value & EditableTagsEnum.FLAG_TrackGenre) != 0 ? Visibility.Visible : Visibility.Collapsed;
                TrackYearBox.Visibility   = (value & EditableTagsEnum.FLAG_TrackYear) != 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The text setters below turn null into an empty string so the boxes never hold null;
        /// TrackGenre differs and passes the value straight to the combo box.
        /// </summary>
        public string TrackNumber
        {
            get { return TrackNumberBox.Text; }
            set
            {
                if (value == null)
                {
                    TrackNumberBox.Text = "";
                    return;
                }
                TrackNumberBox.Text = value;
            }

        }

        public string TrackTitle
        {
            get { return TrackTitleBox.Text; }
            set
            {
                if (value == null)
                {
                    TrackTitleBox.Text = "";
                    return;
                }
                TrackTitleBox.Text = value;
            }
        }

        public string TrackAlbum
        {
            get { return TrackAlbumBox.Text; }
            set
            {
                if (value == null)
                {
                    TrackAlbumBox.Text = "";
                    return;
                }
                TrackAlbumBox.Text = value;
            }
        }

        public string TrackArtist
        {
            get { return TrackArtistBox.Text; }
            set
            {
                if (value == null)
                {
                    TrackArtistBox.Text = "";
                    return;
                }
                TrackArtistBox.Text = value;
            }
        }

        public string TrackAlbumArtist
        {
            get { return TrackAlbumArtistBox.Text; }
            set
            {
                if (value == null)
                {
                    TrackAlbumArtistBox.Text = "";
                    return;
                }
                TrackAlbumArtistBox.Text = value;
            }
        }

        public string TrackGenre
        {
            get { return TrackGenreBox.Text; }
            // Sets the editable combo box text directly, so a genre that is not in the list still
            // appears as typed.
            set { TrackGenreBox.Text = value; }
        }

        public string TrackYear
        {
            get { return TrackYearBox.Text; }
            set
            {
                if (value == null)
                {
                    TrackYearBox.Text = "";
                    return;
                }
                TrackYearBox.Text = value;
            }

        }

        public TrackCoverArtWork TrackCoverArt
        {
            get { return TrackCover.CoverArt; }
            set { TrackCover.CoverArt = value; }
        }

        /// <summary>
        /// Set only by the save-and-next button after a successful OK; UpdateTrack hands it back
        /// through its ref argument.
        /// </summary>
        public bool DoOpenNext { get; set; }
       #endregion // Properties

        /// <summary>
        /// Rejects OK when the year box holds text that does not parse as a positive 32-bit
        /// integer, such as "19a9", "0" or "-5"; it shows a message and keeps the dialog open. An
        /// empty year is accepted, and only then does the base OK handling run.
        /// </summary>
        protected override void m_okButton_MouseButtonUp(object sender, RoutedEventArgs e)
        {
            if (this.TrackYearBox.Text != null && this.TrackYearBox.Text.Length > 0)
            {
                int intYear = 0;

                if (!Int32.TryParse(this.TrackYearBox.Text, out intYear) || intYear <= 0)
                {
                    // Marks the event handled so nothing further reacts to this click.
                    e.Handled = true;
                    MusicStudioMessagebox.ShowMessage(
                        AppInfo.MainWindow,
                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Message.InvalidTags.Year.Text", "The year contains invalid characters."),
                        false);
                    return;
                }
            }

            base.m_okButton_MouseButtonUp(sender, e);
            
        }

        #region "Private Methods"
        /// <summary>
        /// Only makes controls visible and never enables them, so a field shown this way but left
        /// disabled is displayed read-only and is not written back.
        /// </summary>
        protected void SetCustomValueVisibility(EditableTagsEnum visibleValues)
        {
            if (visibleValues == EditableTagsEnum.FLAG_None)
            {
                return;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackNumber) != 0)
            {
                TrackNumberBox.Visibility = Visibility.Visible;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackTitle) != 0)
            {
                TrackTitleBox.Visibility = Visibility.Visible;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackAlbum) != 0)
            {
                TrackAlbumBox.Visibility = Visibility.Visible;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackArtist) != 0)
            {
                TrackArtistBox.Visibility = Visibility.Visible;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0)
            {
                TrackAlbumArtistBox.Visibility = Visibility.Visible;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackGenre) != 0)
            {
                TrackGenreBox.Visibility = Visibility.Visible;
            }

            if ((visibleValues & EditableTagsEnum.FLAG_TrackYear) != 0)
            {
                TrackYearBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A null track returns with the dialog untouched. The tag object is opened only to ask
        /// which fields the file format supports, and it is disposed before the values are copied
        /// into the boxes.
        /// </summary>
        protected void SetTrackInfoToDlg(MusicTrack track)
        {
            if (track == null)
            {
                return;
            }

            // Each canHave result narrows the enabled state set from EditableTags, so a field
            // the caller or the file rules out stays disabled and UpdateTrackFromDlg skips it.
            using (TrackFileTag tag = new TrackFileTag( track, track.SourceURI ))
            {
                // Enable/Disable the controls
                TrackNumberBox.IsEnabled = TrackNumberBox.IsEnabled && tag.canHave(FileTag.Caps.TRACK);
                TrackTitleBox.IsEnabled  = TrackTitleBox.IsEnabled && tag.canHave(FileTag.Caps.TITLE);
                TrackAlbumBox.IsEnabled  = TrackAlbumBox.IsEnabled && tag.canHave(FileTag.Caps.ALBUM);
                TrackArtistBox.IsEnabled  = TrackArtistBox.IsEnabled && tag.canHave(FileTag.Caps.ARTIST);
                TrackAlbumArtistBox.IsEnabled = TrackAlbumArtistBox.IsEnabled && tag.canHave(FileTag.Caps.ALBUMARTIST);
                TrackGenreBox.IsEnabled  = TrackGenreBox.IsEnabled && tag.canHave(FileTag.Caps.GENRE);
                TrackYearBox.IsEnabled  = TrackYearBox.IsEnabled && tag.canHave(FileTag.Caps.YEAR);
                TrackCover.IsEnabled  = TrackCover.IsEnabled && tag.canHave(FileTag.Caps.ARTWORK);
            }

            TrackNumber = track.TrackNumber;
            TrackTitle  = track.Title;
            TrackAlbum  = track.Album;
            TrackArtist = track.Artist;
            TrackAlbumArtist = track.AlbumArtist;
            TrackGenre  = track.Genre;
            TrackYear   = track.Year;
            TrackCoverArt = track.FrontCover;
        }

        /// <summary>
        /// Touches only the per-track fields of the multiple-track mask, so album, album artist,
        /// genre, year and cover keep what the user entered.
        /// </summary>
        protected void SetTrackInfoToDlgInMultiMode(MusicTrack track)
        {
            if (track == null)
            {
                return;
            }

            using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
            {
                // Enable/Disable the controls
                TrackNumberBox.IsEnabled = tag.canHave(FileTag.Caps.TRACK);
                TrackTitleBox.IsEnabled = tag.canHave(FileTag.Caps.TITLE);
                TrackArtistBox.IsEnabled = tag.canHave(FileTag.Caps.ARTIST);
            }

            TrackNumber = track.TrackNumber;
            TrackTitle = track.Title;
            TrackArtist = track.Artist;
        }

        /// <summary>
        /// Copies only the fields whose controls are enabled at this moment, as read through the
        /// EditableTags getter. A null track, or no enabled field, returns before anything changes,
        /// including the change notification.
        /// </summary>
        protected void UpdateTrackFromDlg( MusicTrack track )
        {
            EditableTagsEnum tagsToUpdate =  this.EditableTags;

            if ((track == null) || (tagsToUpdate == EditableTagsEnum.FLAG_None) )
            {
                return;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackNumber) != 0)
            {
                track.TrackNumber = this.TrackNumber;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackTitle) != 0)
            {
                track.Title = this.TrackTitle;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackAlbum) != 0)
            {
                track.Album = this.TrackAlbum;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackArtist) != 0)
            {
                track.Artist = this.TrackArtist;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0)
            {
                track.AlbumArtist = this.TrackAlbumArtist;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackGenre) != 0)
            {
                track.Genre = this.TrackGenre;
                UserEnteredGenreText = this.TrackGenre;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackYear) != 0)
            {
                track.Year = this.TrackYear;
            }

            if ((tagsToUpdate & EditableTagsEnum.FLAG_TrackCover) != 0)
            {
                track.FrontCover = this.TrackCoverArt;
            }

            // Raised once after all assignments, so listeners see the track in its final state.
            track.FireItSelfChanged( );
        }
        #endregion // "Private Methods"

        #region "Event Handlers"
        /// <summary>
        /// The save-and-next button is inserted at index 0, ahead of the existing buttons in the
        /// base dialog's panel; nothing is added when m_buttonPanel is null.
        /// </summary>
        private void EditFileTagsDlg_ContentRendered(object sender, EventArgs e)
        {
            if (m_bDoShowNextButton && (m_buttonPanel != null))
            {
                Button saveAndNextButton = new Button();
                saveAndNextButton.ToolTip = Lang._("MusicStudio.Dialogs.EditFileTagsDialog.ToolTip.SaveAndShowNext", "Save and show next");
                saveAndNextButton.Click +=saveAndNextButton_Click;
                saveAndNextButton.Style = (Style)Application.Current.Resources["MusicStudio.Style.EditFileTagsDialog.ImageButton.SaveAndNext"];
                m_buttonPanel.Children.Insert(0, saveAndNextButton);
            }
        }

        /// <summary>
        /// Runs the OK handling (with its year check) and sets DoOpenNext only if that left Result
        /// true, so a refused close does not request the next track.
        /// </summary>
        private void saveAndNextButton_Click(object sender, RoutedEventArgs e)
        {
            m_okButton_MouseButtonUp(sender, e);
            if (this.Result)
            {
                this.DoOpenNext = true;
            }
        }
        #endregion // /Event Handlers

        #region Genre allow editing
        /// <summary>
        /// A new value is added to the genre list if absent and then selected; setting the same
        /// value again does nothing.
        /// </summary>
        public string UserEnteredGenreText
        {
            get
            {
                return mUserEnteredGenreText;
            }
            set
            {
                if (mUserEnteredGenreText == value)
                {
                    return;
                }
                mUserEnteredGenreText = value;
                GenreListHelper.AddGenreIfNotInList(mUserEnteredGenreText);
                TrackGenreBox.SelectedItem = mUserEnteredGenreText;
            }
        }
        private string mUserEnteredGenreText;

        /// <summary>
        /// Handles Delete in the preview phase, before the editable text box consumes the key. Only
        /// the first highlighted drop-down item is passed to
        /// GenreListHelper.DeleteGenreIfUserDefined; if no item is highlighted, Delete reaches the
        /// text box and edits the typed text as usual.
        /// </summary>
        private void TrackGenreBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                foreach (string item in TrackGenreBox.Items)
                {
                    ComboBoxItem comboBoxItem;
                    // ContainerFromItem returns null for items whose container has not been
                    // generated, and those items are skipped.
                    comboBoxItem = TrackGenreBox.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                    if (comboBoxItem != null && comboBoxItem.IsHighlighted)
                    {
                        GenreListHelper.DeleteGenreIfUserDefined(item);
                        // Don't allow Delete to go through and delete the text in the combobox
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Falls back to the album artist text when the artist box is empty, so a track with no
        /// artist but album artist "Various" yields "Various".
        /// </summary>
        public string Artist
        {
            get
            {
                string result = this.TrackArtistBox.Text;

                if ((result == null) || (result.Length <= 0))
                {
                    result = this.TrackAlbumArtistBox.Text;
                }

                return result;
            }            
        }

        /// <summary>
        /// Reads the album box directly, even when that box is hidden or disabled.
        /// </summary>
        public string AlbumName
        {
            get
            {
                return this.TrackAlbumBox.Text;
            }
        }
    }
}
