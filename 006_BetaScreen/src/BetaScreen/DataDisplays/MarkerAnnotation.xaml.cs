/*
 * Vertical line chart annotation for one marker: each time its data context changes, the new value
 * is also handed to the LabelToolTip element from its XAML.
 */
using SciChart.Charting.Visuals.Annotations;
using System.Windows;
using System.Windows.Controls;

namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// Interaktionslogik für MarkerAnnotation.xaml
    /// </summary>
    public partial class MarkerAnnotation : VerticalLineAnnotation
    {
        public MarkerAnnotation() : base()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, so LabelToolTip already exists whenever the
            // handler runs.
            DataContextChanged += MarkerAnnotation_DataContextChanged;
        }

        private void MarkerAnnotation_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LabelToolTip.DataContext = e.NewValue;
        }
    }
}
