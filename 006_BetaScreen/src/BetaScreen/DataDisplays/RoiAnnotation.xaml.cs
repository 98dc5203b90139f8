/*
 * Composite chart annotation for a region, its content defined in XAML; the constructor only loads
 * that markup.
 */
using SciChart.Charting.Visuals.Annotations;
using System.Windows;
using System.Windows.Controls;

namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// Interaktionslogik für RoiAnnotation.xaml
    /// </summary>
    public partial class RoiAnnotation : CompositeAnnotation
    {
        public RoiAnnotation () : base()
        {
            InitializeComponent();
        }
    }
}
