/*
 * Hosts a zoomable raw-data chart for one hardware channel. Its view model turns off downsampling
 * and clears the display whenever a different channel is selected.
 */
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Controls;

namespace BetaScreen.DataDisplays
{
    public partial class RawDataZoomDisplayUI : UserControl
    {
        public RawDataZoomDisplayUI()
        {
            InitializeComponent();
        }
    }
    public class RawDataZoomDisplayViewModel : RawDataDisplayViewModelBase
    {
        /// <summary>
        /// Delegates with a null layout and hardware channel ID -1.
        /// </summary>
        public RawDataZoomDisplayViewModel() : this(null, -1) { }

        public RawDataZoomDisplayViewModel(Branelor.MeaConfigurations.MeaLayout meaLayout, int hardwareChannelID) : base(meaLayout, hardwareChannelID, false)
        {
            displayCanZoom = true;
            doDownSampling = false;
            this.XAxisDescription = "Zoom";
        }

        public void SetChannel(int zoomHardwareChannelID, string zoomElectrodeLabel)
        {
            // The display is cleared only when the channel actually changes; the label is updated
            // on every call.
            if (this.HwChannelID != zoomHardwareChannelID)
            {
                this.HwChannelID = zoomHardwareChannelID;
                this.ClearDisplay(true);
            }
            this.Label = zoomElectrodeLabel;
        }
    }
}
