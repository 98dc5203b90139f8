using System.Windows;

namespace WpfTools
{
    /// <summary>
    /// The message boxes the programs show for errors and warnings.
    /// </summary>
    public static class StandardMessageBoxes
    {
        /// <summary>
        /// Shows an error message with an OK button.
        /// </summary>
        /// <param name="message">text of the message</param>
        public static void DisplayStandardErrorMessage(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Shows a warning with an OK button.
        /// </summary>
        /// <param name="message">text of the warning</param>
        public static void DisplayStandardWarningMessage(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
