/*
 * A job of the main menu: its settings, and the hooks the wizard calls on every page change.
 */
using System;
using Common;

namespace MusicStudio.Interfaces
{
    public interface IProject : IDisposable
    {
        /// <summary>
        /// The job's key in settings and analytics, e.g. "record".
        /// </summary>
        string ID { get; }

        /// <summary>
        /// True when the application may close without asking first.
        /// </summary>
        bool CloseAppWithoutMessage { get; set; }

        /// <summary>
        /// baseID holds %SETTING% for the name of each setting.
        /// </summary>
        void Load(string baseID);

        bool CanLeavePage(bool nextPage, IWizardPage page);
        void OnEnterPage(bool nextPage, IWizardPage page);
        void OnEnteredPage(bool nextPage, IWizardPage page);
        void OnLeavePage(bool nextPage, IWizardPage page);
    }
}
