/*
 * Supplies the data for a dialog that links to online cover search sites. At construction it asks
 * the interop layer for the list of cover search providers and wraps each one in a
 * DragDropCoverSearchProvider for binding. In design mode it adds four sample providers instead.
 * The description and warning texts are read from the localization table on every request, each
 * with a built-in English default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Ash_Lang2.Interop;

using MusicStudio.Interop.Classes;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes
{    
    internal class DragDropCoverSearchDialogContext : BaseBindingItem
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public DragDropCoverSearchDialogContext()
        {
            CurrentSelectedCoverUriString = null;
            m_providers = new ObservableCollection<DragDropCoverSearchProvider>();

            if (IsInDesignMode)
            {
                m_providers.Add(new DragDropCoverSearchProvider("Provider 123"));
                m_providers.Add(new DragDropCoverSearchProvider("Provider XYZ"));
                m_providers.Add(new DragDropCoverSearchProvider("Provider abc"));
                m_providers.Add(new DragDropCoverSearchProvider("Provider 987"));
            }
            else
            {
                // A null list leaves the provider collection empty instead of failing.
                List<CoversearchProvider> providerICollection = MusicStudio.Interop.MusicStudio.CreateCovdersearchProviderList();
                if (providerICollection != null)
                {
                    foreach (CoversearchProvider provider in providerICollection)
                    {
                        m_providers.Add(new DragDropCoverSearchProvider(provider));
                    }
                }
            }
        }

        ~DragDropCoverSearchDialogContext()
        {
            m_providers = null;
        }

        public String CurrentSelectedCoverUriString { get; set; }

        private string m_currentSearchString;

        /// <summary>
        /// Filled only in the constructor; Providers returns this same instance.
        /// </summary>
        private ObservableCollection<DragDropCoverSearchProvider> m_providers;

        #region Properties

        /// <summary>
        /// Raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        public string CurrentSearchString
        {
            get { return m_currentSearchString; }
            set
            {
                m_currentSearchString = value;
                this.OnPropertyChanged("CurrentSearchString");
            }
        }

        /// <summary>
        /// Recomputed on each read, with a built-in English fallback.
        /// </summary>
        public string DialogDescription
        {
            get
            {
                return Lang._("MusicStudio.Dialogs.DragDropCoverSearchDialog.WindowDescriptionText", "Search online for the perfect album cover. We support you with the search!");
            }
        }

        public string DialogWarnText
        {
            get
            {
                return Lang._("MusicStudio.Dialogs.DragDropCoverSearchDialog.WarnText", "If you click on the links, you will leave the Pelmerel area.");
            }
        }

        public ObservableCollection<DragDropCoverSearchProvider> Providers
        {
            get { return m_providers; }
        }
        #endregion
    }
}
