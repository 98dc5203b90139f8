/*
 * Holds the candidate files and their video counterparts for a selection dialog, plus the one item
 * picked from each list. Both lists start empty in the constructor, so the two not-empty flags can
 * read Count straight away.
 */
using CampdenDataHandling;
using System.Collections.Generic;
using WpfTools.MVVM;

namespace AldaDex.SelectFilesDialog
{
    public class DlgSelectTormeraFileViewModel : ViewModelBase
    {
        #region ChoosenSelections

        /// <summary>
        /// Stays null until something assigns it, since no default is set.
        /// </summary>
        public TormeraFileInfo SelectedTormeraFileInfo { get; set; }
        public TormeraVideoFileInfo SelectedTormeraVideoFileInfo { get; set; }

        #endregion ChoosenSelections

        public List<TormeraFileInfo> TormeraFileList { get; set; }
        public List<TormeraVideoFileInfo> TormeraVideoFileList { get; set; }

        /// <summary>
        /// True once at least one entry has been added.
        /// </summary>
        public bool TormeraFileListIsNotEmpty
        {
            get { return TormeraFileList.Count > 0; }
        }

        public bool TormeraVideoFileListIsNotEmpty
        {
            get { return TormeraVideoFileList.Count > 0; }
        }

        public DlgSelectTormeraFileViewModel()
        {
            TormeraFileList = new List<TormeraFileInfo>();
            TormeraVideoFileList = new List<TormeraVideoFileInfo>();
        }
    }
}
