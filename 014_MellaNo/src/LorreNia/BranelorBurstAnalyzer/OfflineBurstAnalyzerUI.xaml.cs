/*
 * Code-behind for the burst analyzer parameter panel, plus a converter for spike count modes. The
 * constructor hooks the GotFocus event of seven parameter text boxes so that entering a box
 * selects all of its text. SpikeCountModeToStringConverter turns enSpikeCountMode values into
 * display strings for bindings and turns those strings back into values. Both directions throw on
 * input they do not recognise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;


namespace LorreNia.BranelorBurstAnalyzer
{
    public partial class OfflineBurstAnalyzerUI : UserControl
    {
        /// <summary>
        /// The handlers are attached after InitializeComponent because the named text boxes exist
        /// only once the XAML has been loaded.
        /// </summary>
        public OfflineBurstAnalyzerUI()
        {
            this.InitializeComponent();
            
            this.MaxIntervalStartTextBox.GotFocus += new RoutedEventHandler(this.MaxIntervalStartTextBox_OnGotFocus);
            this.MaxIntervalEndTextBox.GotFocus += new RoutedEventHandler(this.MaxIntervalEndTextBox_OnGotFocus);
            this.MinIntervalBetweenTextBox.GotFocus += new RoutedEventHandler(this.MinIntervalBetweenTextBox_OnGotFocus);
            this.MinDurationTextBox.GotFocus += new RoutedEventHandler(this.MinDurationTextBox_OnGotFocus);
            this.MinNumberOfSpikesInBurstTextBox.GotFocus += new RoutedEventHandler(this.MinNumberOfSpikesInBurstTextBox_OnGotFocus);
            this.MinChannelsActiveTextBox.GotFocus += new RoutedEventHandler(this.MinChannelsActiveTextBox_OnGotFocus);
            this.MinSimultaneousChannelsTextBox.GotFocus += new RoutedEventHandler(this.MinSimultaneousChannelsTextBox_GotFocus);
        }

        /// <summary>
        /// Selecting everything on focus means the first keystroke replaces the old value instead
        /// of being inserted into it.
        /// </summary>
        private void MaxIntervalStartTextBox_OnGotFocus(object sender, RoutedEventArgs e) { this.MaxIntervalStartTextBox.SelectAll(); }
        private void MaxIntervalEndTextBox_OnGotFocus(object sender, RoutedEventArgs e) { this.MaxIntervalEndTextBox.SelectAll(); }
        private void MinIntervalBetweenTextBox_OnGotFocus(object sender, RoutedEventArgs e) { this.MinIntervalBetweenTextBox.SelectAll(); }
        private void MinDurationTextBox_OnGotFocus(object sender, RoutedEventArgs e) { this.MinDurationTextBox.SelectAll(); }
        private void MinNumberOfSpikesInBurstTextBox_OnGotFocus(object sender, RoutedEventArgs e) { this.MinNumberOfSpikesInBurstTextBox.SelectAll(); }
        private void MinChannelsActiveTextBox_OnGotFocus(object sender, RoutedEventArgs e) { this.MinChannelsActiveTextBox.SelectAll(); }
        private void MinSimultaneousChannelsTextBox_GotFocus(object sender, RoutedEventArgs e) { this.MinSimultaneousChannelsTextBox.SelectAll(); }
    }



    /// <summary>
    /// The strings here must match the ones ConvertBack accepts exactly, because matching is by
    /// exact, case-sensitive string comparison.
    /// </summary>
    internal class SpikeCountModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null binding value is shown the same way as No_Counting, so an unset mode reads as
            // "No Spike Counting".
            if (value == null)
                return "No Spike Counting";

            // Any non-null value that is not an enSpikeCountMode throws, rather than falling back
            // to a default text.
            if(!(value is enSpikeCountMode))
            {
                throw new ArgumentException();
            }

            enSpikeCountMode mode = (enSpikeCountMode) value;
            switch (mode)
            {
                case enSpikeCountMode.No_Counting: return "No Spike Counting";
                case enSpikeCountMode.Participating: return "Only in Bursts";
                case enSpikeCountMode.Complete_Duration: return "All in Duration";
            }

            // Reached only for an enSpikeCountMode value outside the three named members, for
            // example an integer cast to the enum.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Only strings are accepted. A null value or a value of any other type throws
        /// ArgumentException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value as string;
            if (str == null)
            {
                throw new ArgumentException();
            }

            switch (str)
            {
                case "No Spike Counting": return enSpikeCountMode.No_Counting;
                // "Participating Bursts" also maps to Participating, but Convert never produces
                // it. A round trip of Participating therefore always yields "Only in Bursts".
                case "Participating Bursts":
                case "Only in Bursts": return enSpikeCountMode.Participating;
                case "All in Duration": return enSpikeCountMode.Complete_Duration;
            }

            // Any other string throws, including differences in case or surrounding spaces.
            throw new ArgumentOutOfRangeException();
        }
    }
}
