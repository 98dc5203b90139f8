using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace AnalyzerMain.LoadSaveExperiment
{
    /// <summary>
    /// Interaction logic for DlgLoadAnalyzerSetup.xaml
    /// </summary>
    public partial class DlgLoadAnalyzerSetup : Window
    {
        public DlgLoadAnalyzerSetup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sorts the list by the column; a second click on the same column reverses the order.
        /// </summary>
        public void SortColumn(string columnName)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(ListViewSetups.ItemsSource);
            var direction = ListSortDirection.Ascending;
            // Only the first sort description is examined. Descending order is chosen only when
            // the same column is currently ascending; every other state sorts ascending.
            if (view.SortDescriptions.Count > 0 && view.SortDescriptions[0].PropertyName == columnName && view.SortDescriptions[0].Direction == ListSortDirection.Ascending)
            {
                direction = ListSortDirection.Descending;
            }
            // Cleared first so that only one column sorts at a time.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(columnName, direction));
        }

        #region window management
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }
        #endregion
    }
}
