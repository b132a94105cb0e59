/*
 * Shows a service button with a badge for the in-app message count. Clicking it opens the service
 * menu, but only while the wizard is on the main page.
 */
using MusicStudio.Pages;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace MusicStudio.Controls
{
   /// <summary>
   /// Interaktionslogik für ServiceMenuButton.xaml
   /// </summary>
   public partial class ServiceMenuButton : UserControl, INotifyPropertyChanged
   {
      private int m_inAppMessageCount;
      public ServiceMenuButton()
      {
         InitializeComponent();

         // The control is its own DataContext, so the badge text binds to InAppMessageCount.
         DataContext = this;

         // Starting at zero collapses the badge until messages are set.
         this.InAppMessageCount = 0;
      }

      /// <summary>
      /// Negative values are clamped to zero, and zero hides the badge. Example: setting -3 stores
      /// 0 and collapses it, while setting 2 shows the badge with 2.
      /// </summary>
      public int InAppMessageCount
      {
         get { return m_inAppMessageCount; }
         set
         {
            if (value < 0)
               value = 0;

            if (value == 0)
            {
               if (InAppMessageGrid.Visibility != Visibility.Collapsed)
                  InAppMessageGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
               if (InAppMessageGrid.Visibility != Visibility.Visible)
                  InAppMessageGrid.Visibility = Visibility.Visible;
            }

            m_inAppMessageCount = value;
            OnPropertyChanged("InAppMessageCount");
         }
      }

      private void ServiceButton_Click(object sender, RoutedEventArgs e)
      {
         if (AppInfo.Wizard.CurrentPage == AppInfo.MainPage)
            ((MainMenuPage)AppInfo.MainPage).ServiceMenuPageShow();
      }

      public event PropertyChangedEventHandler PropertyChanged;
      protected void OnPropertyChanged(string name)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
      }
   }
}
