/*
 * Base of controls that work only while they are shown (code only, so XAML controls can derive
 * from it): every change of IsVisible reaches OnVisibilityChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Controls
{
    public class VisibilityDependentUserControl : UserControl
    {
        public VisibilityDependentUserControl()
        {
            IsVisibleChanged += (sender, e) => OnVisibilityChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Derived controls start or stop their work here; the base has none.
        /// </summary>
        protected virtual void OnVisibilityChanged(bool oldValue, bool newValue)
        {
        }
    }
}
