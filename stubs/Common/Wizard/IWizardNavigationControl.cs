// Stand-in for the maker's Common library: IWizardNavigationControl, the buttons pages may switch.
namespace Common.Wizard.Interfaces
{
    public interface IWizardNavigationControl
    {
        bool NextButtonEnabled { get; set; }
        bool PreviousButtonEnabled { get; set; }
        bool HelpButtonEnabled { get; set; }

        /// <summary>
        /// null restores the default label.
        /// </summary>
        string NextButtonText { get; set; }
    }
}
