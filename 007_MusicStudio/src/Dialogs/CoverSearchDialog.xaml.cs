/*
 * Searches Discogs for covers: the search text is sent when the dialog opens and on Search or
 * Enter, the releases found are listed, and the cover of the picked release is downloaded into
 * the cover cache and shown. All of this runs in CoverSearchDialogContext; OK hands on the local
 * copy of the shown cover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ash_Lang2.Interop;
using MusicStudio.Classes;

namespace MusicStudio.Dialogs
{
    public partial class CoverSearchDialog : BaseDialog
    {
        private readonly CoverSearchDialogContext m_context = new CoverSearchDialogContext();

        public CoverSearchDialog(Window owner, string sSearchText)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Title = Lang._("MusicStudio.Dialogs.CoverSearchDialog.Title", "Search a cover");
            SearchButton.Content = Lang._("MusicStudio.Dialogs.CoverSearchDialog.Search", "Search");

            m_context.CurrentSearchString = sSearchText;
            m_context.OnWorkerError += context_OnWorkerError;
            DataContext = m_context;
            ContentRendered += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(m_context.CurrentSearchString))
                    m_context.DoLoadSearchResultsAsync();
            };
        }

        /// <summary>
        /// The local copy of the shown cover; null when none was loaded.
        /// </summary>
        public string CoverUriString
        {
            get { return m_context.CurrentSelectedCoverUriString; }
        }

        /// <summary>
        /// Comes from the search thread.
        /// </summary>
        private void context_OnWorkerError(object sender, string sErrorMessage)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                MusicStudioMessagebox.ShowMessage(this, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sErrorMessage)));
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            m_context.DoLoadSearchResultsAsync();
        }

        /// <summary>
        /// Enter in the search box searches instead of closing the dialog.
        /// </summary>
        private void SearchText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                m_context.DoLoadSearchResultsAsync();
            }
        }

        /// <summary>
        /// A cover picked while another one loads is loaded after it.
        /// </summary>
        private void ResultList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DiscInfoHelper.DiscogsResult result = ResultList.SelectedItem as DiscInfoHelper.DiscogsResult;
            if (result == null)
                return;
            m_context.CurrentCoverToLoad = result.OnlineCoverImage;
            m_context.DoGetSelectedCoverImageAsync(result.OnlineCoverImage);
        }
    }
}
