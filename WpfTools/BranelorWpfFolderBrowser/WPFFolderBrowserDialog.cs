using System.Windows;
using Microsoft.Win32;

namespace BranelorWpfFolderBrowser
{
    /// <summary>
    /// Dialog in which the user chooses a folder (the Windows folder picker).
    /// </summary>
    public class WPFFolderBrowserDialog
    {
        /// <summary>Title of the dialog.</summary>
        public string Title { get; set; }

        /// <summary>Folder shown when the dialog opens.</summary>
        public string InitialDirectory { get; set; }

        /// <summary>The chosen folder (after ShowDialog returned true).</summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Shows the dialog modal to <paramref name="owner"/>.
        /// </summary>
        /// <param name="owner">the window that owns the dialog</param>
        /// <returns>true if a folder was chosen</returns>
        public bool? ShowDialog(Window owner)
        {
            var dialog = new OpenFolderDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
            };
            bool? result = dialog.ShowDialog(owner);
            if (result == true)
            {
                FileName = dialog.FolderName;
            }
            return result;
        }
    }
}
