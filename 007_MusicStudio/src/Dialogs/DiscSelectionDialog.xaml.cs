/*
 * Lets the user pick one of several CDDB entries that match the disc. The rows and the picked
 * index live in DiscSelectionDialogContext; OK needs a picked row, a double click on a row is OK.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ash_Lang2.Interop;
using FreeDB.Interop;
using MusicStudio.Classes;

namespace MusicStudio.Dialogs
{
    public partial class DiscSelectionDialog : BaseDialog
    {
        private readonly DiscSelectionDialogContext m_context = new DiscSelectionDialogContext();

        public DiscSelectionDialog(Window owner, List<FreeDBDiscDesc> discs)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Title = Lang._("MusicStudio.Dialogs.DiscSelectionDialog.Title", "Select the album");
            InfoText.Text = Lang._("MusicStudio.Dialogs.DiscSelectionDialog.Text", "Several albums match the inserted CD. Please select the right one.");

            m_context.InitAlbumList(discs);
            DataContext = m_context;
            this.CanClose += (bIsAborted) => bIsAborted || AlbumList.SelectedIndex >= 0;
        }

        /// <summary>
        /// The index of the picked entry in the list the dialog was given.
        /// </summary>
        public int SelectedAlbumId
        {
            get { return m_context.SelectedAlbumId; }
        }

        private void AlbumList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AlbumList.SelectedIndex >= 0)
                m_okButton_MouseButtonUp(sender, e);
        }
    }
}
