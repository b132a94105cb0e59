/*
 * Asks for one line of text in a modal dialog and lets the caller check and rewrite it before the
 * dialog may close with OK. The CanClose hook runs the OnValidateInputText subscribers, writes
 * back any changed text and refocuses the box on failure; InputText then returns the text only
 * after OK.
 */
using System.Windows;
using System.Windows.Controls;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for EnterTextDialog.xaml
    /// </summary>
    public partial class EnterTextDialog : BaseDialog
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// A handler may change inputText, and the dialog then shows the changed text. With several
        /// subscribers, only the last one's return value counts.
        /// </summary>
        public delegate bool ValidateInputTextHandler(object sender, ref string inputText ) ;
        public event ValidateInputTextHandler OnValidateInputText;

        public EnterTextDialog(Window owner, string windowTitle, string inputBoxLabel)
        {
            InitializeComponent();

            this.Owner          = owner;
            this.CanClose   += new BaseDialog.BaseDialogCanCloseHandler(EnterTextDialog_CanClose);

            TitleLabel.Content = windowTitle;
            InputLabel.Content = inputBoxLabel;

            InputTextBox.Focus();
        }

        private bool EnterTextDialog_CanClose(bool bIsAborted)
        {
            // Cancel always closes, without validation.
            if (bIsAborted)
            {
                return true;
            }

            string inputText = InputTextBox.Text;
            // With no subscriber, every input is accepted, including empty text.
            bool bIsInputOk = (OnValidateInputText == null) || OnValidateInputText(this, ref inputText);

            if (InputTextBox.Text != inputText)
            {
                InputTextBox.Text = inputText;
            }

            if (!bIsInputOk)
            {
                InputTextBox.Focus();
            }

            return bIsInputOk;
        }

        public string InputText
        {
            get
            {
                // After cancel this returns an empty string, not the typed text.
                if ( ! this.Result )
                {
                    return "";
                }
                string result = InputTextBox.Text;
                if ((result == null) || (result.Length < 0))
                {
                    return "";
                }

                return result;
            }
        }
    }
}
