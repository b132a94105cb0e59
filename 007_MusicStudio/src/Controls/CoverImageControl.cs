/*
 * A cover picture with buttons to load it from an image file, to remove it and to search it on
 * Discogs. CoverChanged is raised whenever the cover is set; without a cover the placeholder
 * image of the resources is shown. The data provider tells the cover search what to look for.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ash_Lang2.Interop;
using Microsoft.Win32;
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls
{
    public class CoverImageControl : UserControl
    {
        /// <summary>
        /// The image keeps a fixed 128 by 128 size, and Uniform stretch keeps the picture's aspect
        /// ratio inside it.
        /// </summary>
        private readonly Image m_image = new Image { Width = 128, Height = 128, Stretch = Stretch.Uniform, Margin = new Thickness(4) };
        private TrackCoverArtWork m_coverArt;

        public event EventHandler CoverChanged;

        public CoverImageControl()
        {
            Button loadButton = new Button { Content = Lang._("MusicStudio.Controls.CoverImageControl.Load", "Load..."), Margin = new Thickness(2) };
            loadButton.Click += (sender, e) => loadCoverFromFile();
            Button removeButton = new Button { Content = Lang._("MusicStudio.Controls.CoverImageControl.Remove", "Remove"), Margin = new Thickness(2) };
            // Setting null shows the placeholder and still raises CoverChanged, so listeners also
            // learn when the cover is removed.
            removeButton.Click += (sender, e) => CoverArt = null;
            Button searchButton = new Button { Content = Lang._("MusicStudio.Controls.CoverImageControl.Search", "Search..."), Margin = new Thickness(2) };
            searchButton.Click += (sender, e) => searchCover();
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            buttons.Children.Add(loadButton);
            buttons.Children.Add(removeButton);
            buttons.Children.Add(searchButton);
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_image);
            panel.Children.Add(buttons);
            Content = panel;
            // Called here so the placeholder is already visible before any cover is assigned.
            showCover();
        }

        /// <summary>
        /// Artist and album to search covers for.
        /// </summary>
        public ICoverSearchDataProvider CoverSearchDataProvider { get; set; }

        public TrackCoverArtWork CoverArt
        {
            get { return m_coverArt; }
            // CoverChanged is raised on every assignment, even when the new value is null or the
            // same cover.
            set
            {
                m_coverArt = value;
                showCover();
                CoverChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void showCover()
        {
            // A cover that is null or not IsOk falls back to the placeholder resource; when there
            // is no current Application, the source becomes null and no picture is shown.
            m_image.Source = (m_coverArt != null && m_coverArt.IsOk) ? m_coverArt.CoverImage
                : Application.Current?.Resources["MusicStudio.Style.AudioCDCoverImage"] as ImageSource;
        }

        /// <summary>
        /// The folder of the last image is kept for the next time.
        /// </summary>
        private void loadCoverFromFile()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = Lang._("MusicStudio.Controls.CoverImageControl.Filter", "Images") + "|*.jpg;*.jpeg;*.png;*.gif;*.bmp",
                InitialDirectory = AppInfo.ValueStore?.LoadString(Constants.Registry_Pages_CoverImage_OpenFilePath, "") ?? ""
            };
            // ShowDialog returns a nullable bool, and only true goes on; a cancelled dialog leaves
            // both the cover and the stored folder unchanged.
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                return;
            // The folder is stored before the image is loaded, so it is kept even when the chosen
            // file turns out not to be a readable image.
            AppInfo.ValueStore?.StoreString(Constants.Registry_Pages_CoverImage_OpenFilePath, Path.GetDirectoryName(dialog.FileName));
            changeCoverFromFile(dialog.FileName);
        }

        /// <summary>
        /// Searches Discogs for the provider's artist and album.
        /// </summary>
        private void searchCover()
        {
            // Missing parts become empty and Trim drops the joining space: an artist "X" with no
            // album gives "X", and with no provider at all the text is empty.
            string sSearchText = ((CoverSearchDataProvider?.Artist ?? "") + " " + (CoverSearchDataProvider?.AlbumName ?? "")).Trim();
            CoverSearchDialog dialog = new CoverSearchDialog(Window.GetWindow(this), sSearchText);
            // The cover changes only when the dialog is confirmed and also returns a URI.
            if (dialog.HandleShowModal() && dialog.CoverUriString != null)
                changeCoverFromFile(dialog.CoverUriString);
        }

        private void changeCoverFromFile(string sPathOrUri)
        {
            // This takes either a local path from the file dialog or a URI string from the search,
            // both turned into a Peru URI.
            TrackCoverArtWork cover = new TrackCoverArtWork(Utils.PeruUriFromString(sPathOrUri));
            if (!cover.IsOk)
            {
                // On failure the current cover stays as it was and CoverChanged is not raised.
                MusicStudioMessagebox.ShowMessage(Window.GetWindow(this),
                    Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.Caption", "Information"),
                    Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.Text", "The image could not be loaded."));
                return;
            }
            CoverArt = cover;
        }
    }
}
