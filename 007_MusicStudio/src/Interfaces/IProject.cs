/*
 * A job of the main menu: its settings, its worker, and the hooks the wizard calls on every page
 * change.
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
        void Store(string baseID);

        /// <summary>
        /// The job's work, run by the progress page; null when the job has nothing left to run.
        /// </summary>
        IWorker CreateWorker();

        /// <summary>
        /// Releases folders, codec and devices and empties the lists.
        /// </summary>
        void CleanUp();

        bool CanLeavePage(bool nextPage, IWizardPage page);
        void OnEnterPage(bool nextPage, IWizardPage page);
        void OnEnteredPage(bool nextPage, IWizardPage page);
        void OnLeavePage(bool nextPage, IWizardPage page);
    }
}
