// Stand-in for the maker's Common library: IWizardPage, a page a wizard steps through.
namespace Common
{
    public interface IWizardPage
    {
        IWizardPage Next { get; set; }
        IWizardPage Prev { get; set; }
        string PageTitle { get; }
        string HelpTopic { get; }

        bool CanLeavePage(bool nextPage);
        void OnEnter(bool nextPage);
        void OnEntered(bool nextPage);
        void OnLeave(bool nextPage);
    }
}
