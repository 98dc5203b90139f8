/*
 * Code-behind for the trigger configuration window that forwards button and spinner events to the
 * DlgTriggerConfigurationViewModel held in DataContext. The OK handler asks the view model to
 * validate, then either closes the dialog or shows an error. Each spinner handler passes its value
 * through one shared step-and-clamp helper and writes the result to the matching duration or sweep
 * property.
 */
using System.Windows;
using System.Windows.Controls;

namespace CommonInstruments.CommonRecorder.TriggerConfigurationDialog
{
    /// <summary>
    /// Interaction logic for DlgTriggerConfiguration.xaml
    /// </summary>
    public partial class DlgTriggerConfiguration : Window
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public DlgTriggerConfiguration()
        {
            InitializeComponent();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            var tuple = ((DlgTriggerConfigurationViewModel)DataContext).HandleOkButtonClicked();

            // Setting DialogResult to true closes a window opened with ShowDialog and reports
            // acceptance; on failure the window stays open so the user can correct the input.
            if (tuple.IsOK())
            {
                DialogResult = true;
            }
            else
            {
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(tuple.Message);
            }
        }

        private void SpinnerIncreaseHoursDecrease(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;

            int value = getValueSpinner(sender, e, 0, 96);

            vm.DurationHours = value;
        }

        /// <summary>
        /// Reads the spinner's text box, steps the value by one in the spin direction and clamps it
        /// to min..max; for example, text "59" with Increase and max 59 gives 60, which is clamped
        /// back to 59.
        /// </summary>
        private static int getValueSpinner(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e, int min, int max)
        {
            TextBox spinnerTextBox = (TextBox)((Xceed.Wpf.Toolkit.ButtonSpinner)sender).Content;

            int value;
            // Text that cannot be parsed restarts from min, so "abc" with Decrease and min 1
            // becomes 0 and is then clamped back to 1.
            if (!int.TryParse(spinnerTextBox.Text, out value))
            {
                value = min;
            }

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                value++;
            }
            else
            {
                value--;
            }

            // limit
            if (value < min)
            {
                value = min;
            }

            if (value > max)
            {
                value = max;
            }

            // Writes the clamped value back so the box shows the limited number rather than what
            // was typed.
            spinnerTextBox.Text = value.ToString();

            return value;
        }

        private void SpinnerIncreaseMinutesDecrease(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;

            int value = getValueSpinner(sender, e, 0, 59);

            vm.DurationMinutes = value;
        }

        private void SpinnerIncreaseSecondsDecrease(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;

            int value = getValueSpinner(sender, e, 0, 59);

            vm.DurationSeconds = value;
        }

        private void SpinnerIncreaseSweepsDecrease(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;

            int value = getValueSpinner(sender, e, 1, 100);

            vm.SweepMilliseconds = value;
        }
    }
}
