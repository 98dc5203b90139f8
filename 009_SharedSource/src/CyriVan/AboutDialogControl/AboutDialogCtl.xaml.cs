/*
 * Hosts an about-box user control whose image, foreground brush, header font size and program name
 * are dependency properties that a host can set or bind. The image value is copied by hand into
 * the ApplicationImage element, once in the constructor and again when the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace CyriVan.AboutDialogControl
{
    /// <summary>
    /// Interaction logic for AboutDialogCtl.xaml
    /// </summary>
    public partial class AboutDialogCtl : UserControl
    {
        /// <summary>
        /// Defaults to null, so the image stays empty until a host supplies a source; the other
        /// three properties default to Aqua, 12.0 and "Program Name".
        /// </summary>
        public static readonly DependencyProperty ApplicationImageSourceProperty = DependencyProperty.Register("ApplicationImageSource", typeof(ImageSource), typeof(AboutDialogCtl), new PropertyMetadata());
        public static readonly DependencyProperty ForegroundBrushProperty = DependencyProperty.Register("ForegroundBrush", typeof(Brush), typeof(AboutDialogCtl), new PropertyMetadata(Brushes.Aqua));
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(AboutDialogCtl), new PropertyMetadata(12.0));
        public static readonly DependencyProperty ProgramNameProperty = DependencyProperty.Register("ProgramName", typeof(string), typeof(AboutDialogCtl), new PropertyMetadata("Program Name"));

        public ImageSource ApplicationImageSource
        {
            get { return (ImageSource)GetValue(ApplicationImageSourceProperty); }
            set { SetValue(ApplicationImageSourceProperty, value); }
        }

        public Brush ForegroundBrush
        {
            get { return (Brush)GetValue(ForegroundBrushProperty); }
            set { SetValue(ForegroundBrushProperty, value); }
        }

        public double HeaderFontSize
        {
            get { return (double)GetValue(HeaderFontSizeProperty); }
            set { SetValue(HeaderFontSizeProperty, value); }
        }

        public string ProgramName
        {
            get { return (string)GetValue(ProgramNameProperty); }
            set { SetValue(ProgramNameProperty, value); }
        }

        public AboutDialogCtl()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent because ApplicationImage exists only once the markup
            // is loaded; values the host assigns in its own markup are not applied yet at this
            // point.
            ApplicationImage.Source = ApplicationImageSource;
        }

        private void AboutDialogCtl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Copies the image again once host-assigned values are in place; with no change
            // callback, a source set after this does not reach the image.
            ApplicationImage.Source = ApplicationImageSource;
        }
    }
}
