/*
 * Code-behind for the file-open dialog. The OK button or a double-clicked row closes the dialog
 * with a true result. SortColumn sorts the list by one of four columns and moves a SortAdorner
 * arrow onto that column's header. OnLoaded sets the starting sort (file name ascending) and
 * groups rows by directory. The fields currentSortCol and currentAdorner record which header
 * carries the arrow, so the next SortColumn call can remove it and detect a repeated click.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using BranelorWpfTools.UI;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    public partial class DlgOpenFile
    {
        GridViewColumnHeader currentSortCol;
        private SortAdorner currentAdorner;

        public DlgOpenFile()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void OnDoubleClickRow(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
        }

        public void SortColumn(string columnTag)
        {
            // Drops the old arrow and sort order first, so only one column is ever sorted and
            // marked.
            if (currentSortCol != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(currentSortCol);
                layer.Remove(currentAdorner);
                FileInfoListView.Items.SortDescriptions.Clear();
            }

            // A tag matching none of the cases falls back to file name ascending.
            GridViewColumnHeader col = FilenameHeader;
            var directionSort = ListSortDirection.Ascending;
            var columnTagVal = "FileName";

            switch (columnTag)
            {
                case "FilenameColumn":
                    col = FilenameHeader;
                    columnTagVal = "FileName";
                    directionSort = ListSortDirection.Ascending;
                    break;
                case "MeaNameColumn":
                    col = MeaNameHeader;
                    columnTagVal = "MeaName";
                    directionSort = ListSortDirection.Ascending;
                    break;
                // Time and duration columns start descending, while the name columns start
                // ascending.
                case "StartTimeColumn":
                    col = StartTimeHeader;
                    columnTagVal = "Start";
                    directionSort = ListSortDirection.Descending;
                    break;
                case "DurationColumn":
                    col = DurationHeader;
                    columnTagVal = "Duration";
                    directionSort = ListSortDirection.Descending;
                    break;
            }

            // A repeated click on the same header flips the direction only while the arrow shows
            // the column's default. Example for Start: the first click gives Descending, the
            // second gives Ascending, and the third sees Ascending, which is not the default, so
            // it returns to Descending.
            if (currentSortCol != null && col.Equals(currentSortCol) && currentAdorner.Direction == directionSort)
            {
                if (directionSort == ListSortDirection.Ascending)
                {
                    directionSort = ListSortDirection.Descending;
                }
                else if (directionSort == ListSortDirection.Descending)
                {
                    directionSort = ListSortDirection.Ascending;
                }
            }

            currentSortCol = col;
            currentAdorner = new SortAdorner(currentSortCol, directionSort);
            var newLayer = AdornerLayer.GetAdornerLayer(currentSortCol);
            newLayer.Add(currentAdorner);


            // columnTagVal must name a property of the row items, since the sort works on that
            // property.
            FileInfoListView.Items.SortDescriptions.Add(new SortDescription(columnTagVal, directionSort));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs when the window loads, so the header is in the visual tree when its adorner
            // layer is looked up.
            FileInfoListView.Items.SortDescriptions.Clear();

            currentSortCol = FilenameHeader;
            currentAdorner = new SortAdorner(currentSortCol, ListSortDirection.Ascending);

            var newLayer = AdornerLayer.GetAdornerLayer(currentSortCol);
            newLayer.Add(currentAdorner);

            FileInfoListView.Items.SortDescriptions.Add(new SortDescription("FileName", ListSortDirection.Ascending));

            // Rows are grouped by their FileDirectory property on top of the sort.
            FileInfoListView.Items.GroupDescriptions.Add(new PropertyGroupDescription("FileDirectory"));
        }
    }
}
