/*
 * Code-behind for a recorder control that blocks typed text containing any non-digit character. It
 * does this by marking the preview input event handled when the check fails.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonInstruments.CommonRecorder;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

using Brushes = System.Windows.Media.Brushes;

namespace CommonInstruments.CommonRecorder
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class BranelorRecorderUI : UserControl
    {
        public BranelorRecorderUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Handled to true stops the typed text from reaching the target, so only input
        /// that passes IsDigitsOnly gets through.
        /// </summary>
        private void OnDigitsOnlyNumberPreview(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsDigitsOnly(e.Text);

            base.OnPreviewTextInput(e);

            return;
        }

        /// <summary>
        /// Returns true for an empty string because the loop never runs. char.IsDigit accepts any
        /// Unicode decimal digit, not just 0 to 9.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            bool isDigit = true;
            foreach (char ch in str)
            {
                isDigit = isDigit && char.IsDigit(ch);
            }
            return isDigit;
        }
    }
}
