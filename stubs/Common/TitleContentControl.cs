// Stand-in for the maker's Common library: TitleContentControl, the title bar of the main window (page title,
// Home and Feedback buttons).
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public class TitleContentControl : UserControl
    {
        private readonly TextBlock titleText = new TextBlock { FontSize = 18, Margin = new Thickness(8), VerticalAlignment = VerticalAlignment.Center };
        private readonly Button homeButton = new Button { Content = "Home", Margin = new Thickness(4) };
        private readonly Button feedbackButton = new Button { Margin = new Thickness(4) };
        private readonly TextBlock feedbackNewMarker = new TextBlock { Text = "New", FontSize = 9, FontWeight = FontWeights.Bold, Visibility = Visibility.Collapsed };

        public event RoutedEventHandler HomeClick;
        public event RoutedEventHandler FeedbackClick;

        public TitleContentControl()
        {
            StackPanel feedback = new StackPanel { Orientation = Orientation.Horizontal };
            feedback.Children.Add(new TextBlock { Text = "Feedback" });
            feedback.Children.Add(feedbackNewMarker);
            feedbackButton.Content = feedback;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(feedbackButton, Dock.Right);
            DockPanel.SetDock(homeButton, Dock.Right);
            panel.Children.Add(feedbackButton);
            panel.Children.Add(homeButton);
            panel.Children.Add(titleText);
            homeButton.Click += (s, e) => HomeClick?.Invoke(this, e);
            feedbackButton.Click += (s, e) => FeedbackClick?.Invoke(this, e);
            Content = panel;
        }

        public string Title { get => titleText.Text; set => titleText.Text = value; }
        public bool IsHomeButtonEnabled { get => homeButton.IsEnabled; set => homeButton.IsEnabled = value; }
        public bool IsFeedbackButtonEnabled { get => feedbackButton.IsEnabled; set => feedbackButton.IsEnabled = value; }

        /// <summary>
        /// Shows "New" on the Feedback button.
        /// </summary>
        public bool IsFeedbackNewMarkerVisible { get => feedbackNewMarker.Visibility == Visibility.Visible; set => feedbackNewMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
    }
}
