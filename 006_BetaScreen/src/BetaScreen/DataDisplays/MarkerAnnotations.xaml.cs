/*
 * Composite chart annotation whose content is defined in its XAML; the constructor only loads that
 * markup.
 */
using SciChart.Charting.Visuals.Annotations;
using System.Windows;
using System.Windows.Controls;

namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// Interaktionslogik für MarkerAnnotations.xaml
    /// </summary>
    public partial class MarkerAnnotations : CompositeAnnotation
    {
        public MarkerAnnotations () : base()
        {
            InitializeComponent();
        }
    }
}
