using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// View model of a zoom display: the data of the one channel display chosen in the overview.
    /// </summary>
    public class ZoomDisplayViewModel : DisplayViewModelBase
    {
        private DisplayIdent displayIdent;
        private string displayName;

        /// <summary>
        /// Creates the view model; the voltage range is ±100 µV.
        /// </summary>
        public ZoomDisplayViewModel()
        {
            VoltageRange = new DoubleRange(-100, 100);
            DataSeries = new XyDataSeries<double, double>();
        }

        /// <summary>
        /// Gets or sets the channel display shown; null if none.
        /// </summary>
        public DisplayIdent DisplayIdent
        {
            get { return displayIdent; }
            set
            {
                displayIdent = value;
                OnChanged(nameof(DisplayIdent));
            }
        }

        /// <summary>
        /// Gets or sets the name of the channel shown.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                OnChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Gets the voltage range of the plot.
        /// </summary>
        public DoubleRange VoltageRange { get; private set; }

        /// <summary>
        /// Gets the data shown: time in s, voltage.
        /// </summary>
        public XyDataSeries<double, double> DataSeries { get; private set; }

        /// <summary>
        /// Removes the data shown.
        /// </summary>
        public void ClearData()
        {
            DataSeries.Clear();
        }
    }
}
