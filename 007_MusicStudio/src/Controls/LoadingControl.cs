/*
 * Shows that something is being loaded: a running bar without an end.
 */
using System.Windows.Controls;

namespace MusicStudio.Controls
{
    public class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 8, MinWidth = 60 };
        }
    }
}
