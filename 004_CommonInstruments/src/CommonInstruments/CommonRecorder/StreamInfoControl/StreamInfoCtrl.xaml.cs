using System.Windows;
using System.Windows.Controls;

namespace CommonInstruments.CommonRecorder.StreamInfoControl
{
    /// <summary>
    ///     This class handles the user interaction with a user control that lists stream information.
    /// </summary>
    public partial class StreamInfoCtrl : UserControl
    {
        /// <summary>
        ///     Standard constructor for stream info control.
        /// </summary>
        public StreamInfoCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects the DataContext to be a StreamInfoCtrlViewModel; with any other or no context
        /// the call throws and no dialog opens.
        /// </summary>
        private void buttonClick(object sender, RoutedEventArgs e)
        {
            ((StreamInfoCtrlViewModel)this.DataContext).ExecuteDialog();
        }
    }
}
