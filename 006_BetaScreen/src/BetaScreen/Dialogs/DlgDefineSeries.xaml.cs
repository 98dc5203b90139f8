/*
 * Code-behind for the dosing-series dialog. The default buttons run the view model's commands. OK
 * writes the series to the settings and closes only when the text parses, otherwise keeping the
 * dialog open.
 */
using System.Windows;


namespace BetaScreen.Dialogs
{
	public partial class DlgDefineSeries : Window
	{
        public DlgDefineSeries()
		{
			this.InitializeComponent();

            // Focus is set in the constructor, right after InitializeComponent has created the
            // controls.
            TextBoxCompound.Focus();
        }

        private void ButtonDefault_1To3(object e, RoutedEventArgs args)
        {
            if (this.DataContext is  DlgDefineSeriesViewModel vm && vm.CmdDefault1To3.CanExecute(this))
                vm.CmdDefault1To3.Execute(this);
        }


        private void ButtonDefault_1To10(object e, RoutedEventArgs args)
        {
            if (this.DataContext is  DlgDefineSeriesViewModel vm && vm.CmdDefault1To10.CanExecute(this))
                vm.CmdDefault1To10.Execute(this);
        }


		private void Ok(object e, RoutedEventArgs args)
		{
            // Without this view model as data context, OK closes with a true result and writes
            // nothing.
            if (this.DataContext is  DlgDefineSeriesViewModel vm)
            {
                if (vm.SeriesIsValid)
                    vm.OverwriteSettings();
                else
                {
                    args.Handled = true;
                    return;
                }
            }

            DialogResult = true;
            Close();
        }


		private void Cancel(object e, RoutedEventArgs args)
		{
			DialogResult = false;
            Close();
		}
	}
}
