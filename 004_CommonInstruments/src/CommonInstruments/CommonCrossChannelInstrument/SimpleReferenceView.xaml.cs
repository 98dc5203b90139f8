namespace CommonInstruments.CommonCrossChannelInstrument
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SimpleReferenceView.xaml.
    /// </summary>
    public partial class SimpleReferenceView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleReferenceView"/> class.
        /// </summary>
        public SimpleReferenceView()
        {
            // Loads the XAML markup, and must run before any named element is accessed.
            this.InitializeComponent();
        }
    }
}
