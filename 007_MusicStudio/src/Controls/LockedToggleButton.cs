/*
 * A toggle button that a click checks but does not uncheck, so a row of them works like radio
 * buttons whose owner unchecks the others.
 */
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls
{
    public class LockedToggleButton : ToggleButton
    {
        protected override void OnToggle()
        {
            if (IsChecked != true)
                base.OnToggle();
        }
    }
}
