/*
 * A text box that takes digits only, typed or pasted.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicStudio.Controls
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
        {
            DataObject.AddPastingHandler(this, (sender, e) =>
            {
                // Pasted data with no Unicode text is cancelled, and a paste such as "12a" is
                // refused whole rather than trimmed to "12".
                string text = e.DataObject.GetDataPresent(DataFormats.UnicodeText) ? (string)e.DataObject.GetData(DataFormats.UnicodeText) : null;
                if (text == null || !text.All(char.IsDigit))
                    e.CancelCommand();
            });
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Marking non-digit input handled keeps it out of the box; char.IsDigit also accepts
            // other scripts' decimal digits.
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }
    }
}
