/*
 * Finds a cover on the web: each cover-search site opens the browser with the search text, and a
 * drop window beside the dialog takes the picture the user drags onto it or copies (a picture, a
 * file, or the picture's address). OK hands on the drop window's picture; closing the dialog
 * closes the drop window.
 */
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes;

namespace MusicStudio.Dialogs
{
    public partial class DragDropCoverSearchDialog : NotifyPropertyChangedDialog
    {
        private readonly DragDropCoverSearchDialogContext m_context = new DragDropCoverSearchDialogContext();
        private readonly DragDropCoverSearchDropDialog m_dropDialog;

        public DragDropCoverSearchDialog(Window owner, string sSearchText) : base(Constants.HelpTopic_DragDropCoverSearchDialog)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Title = Lang._("MusicStudio.Dialogs.DragDropCoverSearchDialog.Title", "Search a cover on the web");
            DropHintText.Text = Lang._("MusicStudio.Dialogs.DragDropCoverSearchDialog.DropHint", "Drag the cover you found onto the cover window, or copy it or its address.");

            m_context.CurrentSearchString = sSearchText;
            DataContext = m_context;

            // Shown once this dialog is up, so the modal dialog leaves it enabled.
            m_dropDialog = new DragDropCoverSearchDropDialog(owner, Constants.MAX_ONLINE_LOADED_COVER_SIZE);
            ContentRendered += (sender, e) => m_dropDialog.Show();
            Closed += (sender, e) =>
            {
                if (m_dropDialog.IsVisible)
                    m_dropDialog.Close();
            };
            CanClose += (bIsAborted) =>
            {
                if (!bIsAborted)
                    m_context.CurrentSelectedCoverUriString = m_dropDialog.CoverUriString;
                return true;
            };
        }

        /// <summary>
        /// The file of the picture taken; null when there is none.
        /// </summary>
        public string CoverUriString
        {
            get { return m_context.CurrentSelectedCoverUriString; }
        }

        private void ProviderButton_Click(object sender, RoutedEventArgs e)
        {
            DragDropCoverSearchProvider provider = (sender as FrameworkElement)?.DataContext as DragDropCoverSearchProvider;
            provider?.OpenSearch(m_context.CurrentSearchString);
        }
    }
}
