// Stand-in for the maker's Common library: WizardNavigationControl, the wizard's Back, Next, Help and Home buttons.
using System.Windows;
using System.Windows.Controls;
using Common.Wizard.Interfaces;

namespace Common
{
    public class WizardNavigationControl : UserControl, IWizardNavigationControl
    {
        private const string DefaultNextText = "Next >";
        private readonly Button previousButton = new Button { Content = "< Back" };
        private readonly Button nextButton = new Button { Content = DefaultNextText };
        private readonly Button helpButton = new Button { Content = "Help" };
        private readonly Button homeButton = new Button { Content = "Home" };

        public event RoutedEventHandler PreviousClick;
        public event RoutedEventHandler NextClick;
        public event RoutedEventHandler HelpClick;
        public event RoutedEventHandler HomeClick;

        public WizardNavigationControl()
        {
            DockPanel panel = new DockPanel { LastChildFill = false };
            foreach (Button button in new[] { helpButton, homeButton, nextButton, previousButton })
            {
                button.MinWidth = 80;
                button.Margin = new Thickness(4);
                DockPanel.SetDock(button, button == helpButton || button == homeButton ? Dock.Left : Dock.Right);
                panel.Children.Add(button);
            }
            previousButton.Click += (s, e) => PreviousClick?.Invoke(this, e);
            nextButton.Click += (s, e) => NextClick?.Invoke(this, e);
            helpButton.Click += (s, e) => HelpClick?.Invoke(this, e);
            homeButton.Click += (s, e) => HomeClick?.Invoke(this, e);
            Content = panel;
        }

        public bool NextButtonEnabled { get => nextButton.IsEnabled; set => nextButton.IsEnabled = value; }
        public bool PreviousButtonEnabled { get => previousButton.IsEnabled; set => previousButton.IsEnabled = value; }
        public bool HelpButtonEnabled { get => helpButton.IsEnabled; set => helpButton.IsEnabled = value; }
        public bool HomeButtonEnabled { get => homeButton.IsEnabled; set => homeButton.IsEnabled = value; }
        public string NextButtonText { get => (string)nextButton.Content; set => nextButton.Content = value ?? DefaultNextText; }
    }
}
