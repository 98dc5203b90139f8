/*
 * Code-behind for the test-substance dialog. It moves keyboard focus once a view model arrives,
 * and closes on Escape, OK or Cancel with the matching DialogResult. It also filters what may be
 * typed or pasted into the text boxes wired to its handlers, so that only ASCII letters and digits
 * get in.
 */
using System.Windows;
using System.Windows.Input;


namespace BetaScreen.Dialogs
{
	public partial class DlgNextCompound : Window
	{
		public DlgNextCompound()
		{
			this.InitializeComponent();

            // Set focus depending on whether the compound may be edited
            this.DataContextChanged +=  (o, args) =>
            {
                if (DataContext is DlgNextCompoundViewModel vm)
                {
                    if (vm.CanEdit)
                        TextBoxCompound.Focus();
                    else
                        TextBoxNotes.Focus();
                }
            };

            // Handled at window level in the preview phase, so Escape cancels the dialog whichever
            // control has focus.
            this.PreviewKeyDown += (o, args) =>
            {
                if (args.Key == Key.Escape)
                {
                    DialogResult = false;
                    Close();
                }
            };
        }


		private void Ok(object e, RoutedEventArgs args)
		{
			DialogResult = true;
			Close();
		}


		private void Cancel(object e, RoutedEventArgs args)
		{
			DialogResult = false;
            Close();
		}

        #region Methods for validation of text input (prevent special characters for Office)
        private void TextBox_PreviewTextInput(object e, TextCompositionEventArgs args)
        {
            if (!IsTextAllowed(args.Text))
                args.Handled = true;
        }


        private void TextBox_PreviewKeyDown(object e, KeyEventArgs args)
        {
            // Whitespace still allowed for notes
            if (args.Key == Key.Space)
                args.Handled = true;
        }


        /// <summary>
        /// Pasted data is kept only when it holds a string made wholly of allowed characters;
        /// non-text data and any other text cancel the paste.
        /// </summary>
        private void TextBox_Pasting(object e, DataObjectPastingEventArgs args)
        {
            if (args.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)args.DataObject.GetData(typeof(string));
                if (IsTextAllowed(text))
                    return;
            }

            args.CancelCommand();
        }


        private bool IsTextAllowed(string text)
        {
            // Matches any run of characters other than ASCII letters and digits, so "Abc1" passes,
            // "Abc-1" fails, and an empty string passes.
            var regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]+");
            return !regex.IsMatch(text);
        }
        #endregion Methods for validation of text input
    }
}
