// Stand-in for the maker's Common library: IWizard, the host that steps through wizard pages.
namespace Common.Wizard.Interfaces
{
    public interface IWizard
    {
        IWizardNavigationControl NavigationControl { get; }
        IWizardPage CurrentPage { get; }

        void NextPage();
        void PreviousPage();
    }
}
