/*
 * Holds the album matches shown in a disc selection dialog, together with the number of the album
 * the user picked. InitAlbumList appends either ready FreeDBAlbumResult rows or FreeDBDiscDesc
 * entries, copying only the title from the latter. It never clears the list, so calling it twice
 * shows both sets. SelectedAlbumId starts at 0.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using FreeDB.Interop;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru;

namespace MusicStudio.Classes
{     
    internal class DiscSelectionDialogContext: BaseBindingItem
    {
        #region Constructor

        public DiscSelectionDialogContext()
        {
            // The collection is created once, and because it is observable, rows added later
            // appear in the bound list.
            m_Albumlist = new ObservableCollection<DiscInfoHelper.FreeDBAlbumResult>();
            m_SelectedAlbumId = 0;
        }

        ~DiscSelectionDialogContext()
        {
            m_Albumlist = null;
        }

        #endregion

        #region Declarations
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private ObservableCollection<DiscInfoHelper.FreeDBAlbumResult > m_Albumlist;
        private int m_SelectedAlbumId;
        #endregion

        #region Properties

        public ObservableCollection<DiscInfoHelper.FreeDBAlbumResult> CurrentAlbumList
        {
            get 
            {
                // The sample albums are added once, on the first read.
                if (IsInDesignMode && m_Albumlist.Count == 0)
                {
                    DiscInfoHelper.FreeDBAlbumResult album = new DiscInfoHelper.FreeDBAlbumResult();
                    album.AlbumName = "Album 1";
                    m_Albumlist.Add(album);

                    album = new DiscInfoHelper.FreeDBAlbumResult();
                    album.AlbumName = "Album 2";
                    m_Albumlist.Add(album);
                    
                    album = new DiscInfoHelper.FreeDBAlbumResult();
                    album.AlbumName = "Album 3";
                    m_Albumlist.Add(album);
                }
                return m_Albumlist; 
            }
        }

        /// <summary>
        /// This is a plain value with no change notification, so a change made in code does not
        /// reach bindings.
        /// </summary>
        public int SelectedAlbumId
        {
            get { return m_SelectedAlbumId; }
            set { m_SelectedAlbumId = value; }
        }


        #endregion

        /// <summary>
        ///  Init the displayed Albums
        /// </summary>
        /// <param name="albums">Found Albums on freedb.org</param>
        public void InitAlbumList(List<DiscInfoHelper.FreeDBAlbumResult> albums)
        {
            // A null list throws when it is enumerated.
            foreach (DiscInfoHelper.FreeDBAlbumResult album in albums)
            {
                m_Albumlist.Add(album);
            }
        }

        public void InitAlbumList(List<FreeDBDiscDesc> albums)
        {
            foreach (FreeDBDiscDesc album in albums)
            {
                // Only the title is kept, trimmed; genre, artist, ID and year stay empty.
                m_Albumlist.Add(new DiscInfoHelper.FreeDBAlbumResult(album.Title));
            }
        }
        
    }
}
