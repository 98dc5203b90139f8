/*
 * Defines the offline cross-channel instrument's control and its view model, which feeds one
 * offline data display for input channels and one for output channels. A layout change on either
 * side resets that display's overview and zoom, refreshes sample rate and ADC step factor from the
 * first input stream, and then picks a channel to focus. Both displays always take those two
 * values from the same input stream. ResetLayout clears both displays before the base reset runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonInstruments.CommonCrossChannelInstrument;
using BranelorDisplayControls.DataDisplayAnalyzer;

namespace MellaNo.SolneRia
{
    public partial class OfflineCrossChannelInstrumentUI : UserControl
    {
        public OfflineCrossChannelInstrumentUI()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Holds the input and output display view models. Both are created in every constructor path,
    /// so the properties are never null after construction.
    /// </summary>
    public class OfflineCrossChannelInstrumentViewModel : CrossChannelInstrumentViewModelBase
    {
        private OfflineDataDisplayViewModel inputOfflineDataDisplayVM;
        public OfflineDataDisplayViewModel InputOfflineDataDisplayVM
        {
            get { return inputOfflineDataDisplayVM; }
        }

        private OfflineDataDisplayViewModel outputOfflineDataDisplayVM;
        public OfflineDataDisplayViewModel OutputOfflineDataDisplayVM
        {
            get { return outputOfflineDataDisplayVM; }
        }

        private bool isDataAcquisitionRunning;
        public bool IsDataAcquisitionRunning
        {
            get { return isDataAcquisitionRunning; }
            // OnChanged is raised on every assignment, even when the value does not change.
            set
            {
                isDataAcquisitionRunning = value;

                OnChanged("IsDataAcquisitionRunning");
            }
        }

        /// <summary>
        /// The parameterless constructor passes a null instrument to the base and takes the
        /// default-name branch below.
        /// </summary>
        public OfflineCrossChannelInstrumentViewModel() : base(null) { }

        public OfflineCrossChannelInstrumentViewModel(OfflineCrossChannelInstrument crossChannelInstrument)
            : base(crossChannelInstrument)
        {
            if (crossChannelInstrument != null)
            {
                inputOfflineDataDisplayVM = new OfflineDataDisplayViewModel(new OfflineDataDisplaySettings());
                outputOfflineDataDisplayVM = new OfflineDataDisplayViewModel(new OfflineDataDisplaySettings());
            }
            else
            {
                inputOfflineDataDisplayVM = new OfflineDataDisplayViewModel(new OfflineDataDisplaySettings());
                outputOfflineDataDisplayVM = new OfflineDataDisplayViewModel(new OfflineDataDisplaySettings());
                // Only an instance without an instrument gets this default name; otherwise the
                // name is left to the base class.
                this.UserDefinedInstrumentName = "Cross-Channel Instr.";
            }
        }

        /// <summary>
        /// Builds a buffered channel series set over the layout with one sampled-data series, binds
        /// it to the display with a title, and copies sample rate and scaled conversion factor from
        /// the first input stream if they exist.
        /// </summary>
        private void SetupSeriesInDataDisplayVM(BranelorDisplayControls.DataDisplayViewModel offlineDataDisplay, WelraTra.Plots.Series.IChannelLayoutDescription layout, string title)
        {
            var channelSeriesSet = new WelraTra.Plots.Series.Model.BufferedChannelSeriesSet<Int64, int>(new WelraTra.Plots.Series.ChannelLayout(layout));
            var series = channelSeriesSet.AddSeries<WelraTra.Plots.Series.SampledDataChannelSeries<Int64, int, int>>();

            offlineDataDisplay.ChannelSeriesSet = channelSeriesSet;
            offlineDataDisplay.ChannelPlotTitle = title;

            var inPorts = this.CrossChannelInstrument.Ports.GetDataInPorts();

            // This assumes at least one data input port exists. It reads the first stream of the
            // first port, which must be SampledDataStreamSettings or the cast throws.
            if (inPorts[0].InPortStreamSettings.Count > 0)
            {
                var sampledDataStreamSettings = ((NorneMex.Core.Streams.SampledDataStreamSettings)inPorts[0].InPortStreamSettings[0]);

                if (sampledDataStreamSettings.PhysicalUnitInfoHandler != null)
                {
                    offlineDataDisplay.ElectrodeSampleRate = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();

                    // The conversion factor is divided by 1,000,000 before it is stored as the ADC
                    // step factor; for example, 2,000,000 becomes 2.
                    offlineDataDisplay.ElectrodeAdcStepFactor = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                }
            }
        }

        private void UpdateInfoFromInputStream()
        {
            var inPorts = this.CrossChannelInstrument.Ports.GetDataInPorts();

            if (inPorts[0].InPortStreamSettings.Count > 0)
            {
                var sampledDataStreamSettings = ((NorneMex.Core.Streams.SampledDataStreamSettings)inPorts[0].InPortStreamSettings[0]);

                if (sampledDataStreamSettings.PhysicalUnitInfoHandler != null)
                {
                    InputOfflineDataDisplayVM.ElectrodeSampleRate = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    // The output display copies the input's values, so both plots use the same
                    // sample rate and step factor.
                    OutputOfflineDataDisplayVM.ElectrodeSampleRate = InputOfflineDataDisplayVM.ElectrodeSampleRate;

                    InputOfflineDataDisplayVM.ElectrodeAdcStepFactor = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                    OutputOfflineDataDisplayVM.ElectrodeAdcStepFactor = InputOfflineDataDisplayVM.ElectrodeAdcStepFactor;
                }
            }
        }

        public override void ResetLayout()
        {
            // A null cast to the concrete type picks the electrode-array overload of SetLayout; a
            // bare null could be ambiguous between the overloads.
            InputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout((Branelor.MeaConfigurations.DisplayElectrodeArrayLayout)null);
            InputOfflineDataDisplayVM.OfflineDataZoomDisplayViewModel.ClearData();

            OutputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout((WelraTra.Plots.Series.IChannelLayoutDescription)null);
            OutputOfflineDataDisplayVM.OfflineDataZoomDisplayViewModel.ClearData();

            // The base reset runs after both displays are cleared.
            base.ResetLayout();
        }

        public override void InputChannelLayoutChangedTo(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            // A null electrode layout stays null, and SetupUIForLayoutChange then clears the
            // focused channel.
            var chLayout = displayLayout != null
                ? BranelorDisplayControls.Common.ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout)
                : null;
            SetupUIForLayoutChange(InputOfflineDataDisplayVM, chLayout);
            // This runs after SetupUIForLayoutChange, so the electrode-array overload is applied
            // last to the input overview.
            InputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout(displayLayout);
		}

        public override void OutputChannelLayoutChangeTo(WelraTra.Plots.Series.IChannelLayoutDescription outputLayout)
        {
            SetupUIForLayoutChange(OutputOfflineDataDisplayVM, outputLayout);
            OutputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout(outputLayout);
        }

        /// <summary>
        /// The focus falls back in this order: keep the zoomed hardware channel if the new layout
        /// still has it, else the channel at slot (0,0), else the first listed channel. For
        /// example, if channel 12 was zoomed and is gone, and slot (0,0) holds 5, then 5 gets
        /// focus.
        /// </summary>
        private void SetupUIForLayoutChange(OfflineDataDisplayViewModel offlineDataDisplayVM, WelraTra.Plots.Series.IChannelLayoutDescription layout)
        {
            var overviewDisplay = offlineDataDisplayVM.OfflineDataOverviewDisplayViewModel;
            overviewDisplay.SetLayout(layout);

            var zoomDisplay = offlineDataDisplayVM.OfflineDataZoomDisplayViewModel;
            zoomDisplay.ClearData();

            // This refresh runs for input and output layout changes alike, because both displays
            // read the input stream.
            UpdateInfoFromInputStream();

            if (layout == null)
            {
                offlineDataDisplayVM.ResetFocusedChannel();
                return;
            }

            // If no channel was zoomed before, the display stays without focus after the clear
            // above.
            if (zoomDisplay.DisplayIdent == null)
            {
                return;
            }

            if (layout.ContainsChannel(zoomDisplay.DisplayIdent.HardwareID))
            {
                // If a channel sits in several slots, the first one returned is used.
                var slotID = layout.GetSlotOfChannel(zoomDisplay.DisplayIdent.HardwareID).First();
                var channelDisplayID = new BranelorDisplayControls.Common.DisplayIdent(slotID.Item1, slotID.Item2, zoomDisplay.DisplayIdent.HardwareID);

                offlineDataDisplayVM.SetFocusedChannelTo(channelDisplayID);
                return;
            }


            int? firstChannelID = layout.GetChannelForSlot(0, 0);

            if (firstChannelID != null)
            {
	            var slotID = layout.GetSlotOfChannel((int) firstChannelID).First();
	            var channelDisplayID = new BranelorDisplayControls.Common.DisplayIdent(slotID.Item1, slotID.Item2, firstChannelID.Value);

	            offlineDataDisplayVM.SetFocusedChannelTo(channelDisplayID);

                return;
            }

            // With no slot (0,0) and no channels, nothing can be focused.
            if(layout.Channels.Count <= 0)
            {
                offlineDataDisplayVM.ResetFocusedChannel();
                return;
            }


            firstChannelID = layout.Channels.First();
        
            // This assumes every listed channel maps to at least one slot; otherwise First()
            // throws.
            var slotIdentifier = layout.GetSlotOfChannel(firstChannelID.Value).First();

            var chDisplayID = new BranelorDisplayControls.Common.DisplayIdent(slotIdentifier.Item1, slotIdentifier.Item2, firstChannelID.Value);

            offlineDataDisplayVM.SetFocusedChannelTo(chDisplayID);
        }

        public override void ThemeChanged(NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme oldTheme, NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme newTheme)
        {
        }
    }
}
