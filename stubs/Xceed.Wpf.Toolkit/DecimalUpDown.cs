// Stand-in for the Xceed Extended WPF Toolkit's DecimalUpDown, written from this project's callers; it is not
// the vendor's code. The control holds a decimal value (bound two-way by default); nothing of the vendor's look
// is drawn.

using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// An input of a decimal number.
    /// </summary>
    public class DecimalUpDown : Control
    {
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(decimal?), typeof(DecimalUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public decimal? Value
        {
            get { return (decimal?)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
    }
}
