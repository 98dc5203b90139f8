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
    /// Interaktionslogik für RoiAnnotations.xaml
    /// </summary>
    public partial class RoiAnnotations : CompositeAnnotation
    {
        public RoiAnnotations () : base()
        {
            InitializeComponent();
        }
    }
}
