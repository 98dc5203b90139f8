/*
 * Backs the offline spike detector panel. It owns a timestamp display and a cutout display, and
 * exposes the detector's per-channel rising and falling thresholds for the channel the timestamp
 * display has focused. Thresholds change from two sides. Typing an absolute value writes into
 * DetectorParameter and calls RefreshGui, which pushes every threshold back to the display through
 * SetThresholds. Dragging a line in the zoom display raises events whose handlers write the value
 * into DetectorParameter and make the detector recalculate its spikes. Button changes in the
 * multiwell layout are forwarded to the detector as channel selection.
 */
using System.Collections.Generic;
using BranelorDisplayControls.SpikeOfflineDisplay;
using BranelorDisplayControls.SpikeOfflineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay;
using CommonInstruments.CommonSpikeDetector;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using Branelor.MeaConfigurations;
using CyriVan;

namespace MellaNo.QualeVio
{
    public class OfflineSpikeDetectorViewModel : SpikeDetectorViewModelBase
    {
        private SpikeTsDisplayViewModel spikeTsDisplayViewModel;
        private bool isDataAcquisitionRunning;
        private SpikeCutoutDisplayViewModel spikeCutoutDisplayViewModel;
        /// <summary>
        /// Held in units of a thousandth of a millisecond, since BeginStatEstimation divides it by
        /// 1000 to get milliseconds.
        /// </summary>
        private long realBeginOfStatEstimation;

        public SpikeTsDisplayViewModel SpikeTsDisplayViewModel => spikeTsDisplayViewModel;
        public SpikeCutoutDisplayViewModel SpikeCutoutDisplayViewModel => spikeCutoutDisplayViewModel;

        /// <summary>
        /// The offline view shows no threshold text here, so both overrides return an empty string.
        /// </summary>
        public override string RisingThresholdValue => string.Empty;
        public override string FallingThresholdValue => string.Empty;

        public bool IsDataAcquisitionRunning
        {
            get => isDataAcquisitionRunning;
            set
            {
                isDataAcquisitionRunning = value;
                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }

        public decimal RisingAbsoluteThreshold
        {
            get
            {
                // Returns 0 when no channel is focused or the focused channel has no entry, so the
                // field never throws on a missing key.
                if (SpikeTsDisplayViewModel.FocusedChannel != null && DetectorParameter.RisingThresholdValue.ContainsKey((int)SpikeTsDisplayViewModel.FocusedChannel))
                    return DetectorParameter.RisingThresholdValue[(int)SpikeTsDisplayViewModel.FocusedChannel];

                return 0;
            }
            set
            {
                // Values for an unfocused or unknown channel are dropped silently; the change
                // notification and redraw happen only after a real write.
                if (SpikeTsDisplayViewModel.FocusedChannel != null && DetectorParameter.RisingThresholdValue.ContainsKey((int)SpikeTsDisplayViewModel.FocusedChannel))
                {
                    DetectorParameter.RisingThresholdValue[(int)SpikeTsDisplayViewModel.FocusedChannel] = value;

                    OnChanged(nameof(RisingAbsoluteThreshold));
                    // RefreshGui ends in SetThresholds, so the new value is redrawn on the traces
                    // right away.
                    RefreshGui();
                }
            }
        }

        public decimal FallingAbsoluteThreshold
        {
            get
            {
                if (SpikeTsDisplayViewModel.FocusedChannel != null && DetectorParameter.FallingThresholdValue.ContainsKey((int)SpikeTsDisplayViewModel.FocusedChannel))
                    return DetectorParameter.FallingThresholdValue[(int)SpikeTsDisplayViewModel.FocusedChannel];

                return 0;
            }
            set
            {
                if (SpikeTsDisplayViewModel.FocusedChannel != null && DetectorParameter.FallingThresholdValue.ContainsKey((int)SpikeTsDisplayViewModel.FocusedChannel))
                {
                    DetectorParameter.FallingThresholdValue[(int)SpikeTsDisplayViewModel.FocusedChannel] = value;

                    OnChanged(nameof(FallingAbsoluteThreshold));
                    RefreshGui();
                }
            }
        }

        public string BeginStatEstimation
        {
            get
            {
                // Example: 3,723,456,000 gives 3,723,456 ms, so 1 hour, 62 % 60 = 2 minutes, 3723
                // % 60 = 3 seconds and 456 ms, shown as "01:02:03.456". Hours are not wrapped and
                // can run past two digits.
                long totalMilliSeconds = realBeginOfStatEstimation / 1000;
                int hours = (int)(totalMilliSeconds / 3600000);
                int minutes = (int)(totalMilliSeconds / 60000) % 60;
                int seconds = (int)((totalMilliSeconds / 1000) % 60);
                int milliSeconds = (int)(totalMilliSeconds % 1000);
                return "Std. Dev. Calc. Begin: " + string.Format("{0:00}:{1:00}:{2:00}.{3:000}", hours, minutes, seconds, milliSeconds);
            }
        }

        public void UpdateBeginEstimation(long realBeginOfStatEstim)
        {
            realBeginOfStatEstimation = realBeginOfStatEstim;
            OnChanged(nameof(BeginStatEstimation));
        }

        /// <summary>
        /// With a null detector no MultiwellLayoutViewModel is created or subscribed.
        /// </summary>
        public OfflineSpikeDetectorViewModel() : this(null)
        {
        }
        public OfflineSpikeDetectorViewModel(OfflineSpikeDetector spikeDetector)
        {
            spikeTsDisplayViewModel = new SpikeTsDisplayViewModel();
            spikeCutoutDisplayViewModel = new SpikeCutoutDisplayViewModel();

            // These subscriptions let threshold lines dragged in the zoom display flow back into
            // DetectorParameter through the two handlers below.
            spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.EvtRisingThresholdChanged += TsZoomThresholdDisplay_RisingThresholdChanged;
            spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.EvtFallingThresholdChanged += TsZoomThresholdDisplay_FallingThresholdChanged;

            AvailableDetectionTypes = new List<DetectionType>{ DetectionType.none, DetectionType.negative, DetectionType.positive };

            this.spikeDetector = spikeDetector;
            // ThresholdDetectionStatusChanged reports through this reference, which is the
            // timestamp display.
            spikeDetectorDisplayVMI = SpikeTsDisplayViewModel;

            if (spikeDetector != null)
            {
                MultiwellLayoutViewModel = new MultiwellLayoutViewModel(spikeDetector.SpikeDetectorSettings.MultiwellLayoutSettings);
                MultiwellLayoutViewModel.EvtChannelButtonChanged += MultiwellLayoutViewModelEvtChannelButtonChanged;
            }
        }

        private void MultiwellLayoutViewModelEvtChannelButtonChanged(ButtonChangedEventArgs args)
        {
            // A yellow button means the channel is selected; any other state deselects it.
            spikeDetector.UpdateChannelSelected(args.HardwareID, args.ButtonState == ButtonPanelItem.EnMeaButtonState.Yellow);
        }

        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
        }

        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            spikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.SetLayout(displayLayout);
            spikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.SetVoltageRange(spikeTsDisplayViewModel.VoltageRange.Min, spikeTsDisplayViewModel.VoltageRange.Max);
            // Clears the zoom display so it shows no channel until one is focused in the new
            // layout.
            spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.DisplayIdent = null;
            spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.DisplayName = string.Empty;
            spikeCutoutDisplayViewModel.SetLayout(displayLayout, SelectedArray, 1000);
        }

        public void SetThresholds()
        {
            // Also refreshes the begin text, because RefreshGui reaches here.
            OnChanged(nameof(BeginStatEstimation));
            SpikeDetectorParameter parameter = DetectorParameter;
            // Each flag is ANDed with ThresholdDetectionActive, so turning detection off hides
            // both lines while the per-channel values stay stored.
            spikeTsDisplayViewModel.SetThresholds(ThresholdDetectionActive && parameter.RisingThreshold, ThresholdDetectionActive && parameter.FallingThreshold,
                                                  parameter.RisingThresholdValue, parameter.FallingThresholdValue);
        }

        private void TsZoomThresholdDisplay_RisingThresholdChanged(BranelorDisplayControls.Common.DisplayIdent displayIdent)
        {
            // A null ident means there is no channel to update, so nothing is written or notified.
            if (displayIdent == null)
                return;

            // If the channel has no trace in the overview, the parameter stays unchanged, but the
            // notification below still fires.
            SpikeTraceThresholdsViewModel displayedTrace = spikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            if (displayedTrace != null)
            {
                displayedTrace.RisingSpikeThreshold = spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.RisingSpikeThreshold;
                if (DetectorParameter.RisingThresholdValue.ContainsKey(displayIdent.HardwareID))
                {
                    // Only channels that already have an entry are updated; no key is added.
                    // Spikes are recalculated only after such a write.
                    DetectorParameter.RisingThresholdValue[displayIdent.HardwareID] = (decimal)spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.RisingSpikeThreshold;

                    spikeDetector.RecalculateAndDrawSpikes();
                }
            }
            OnChanged(nameof(RisingAbsoluteThreshold));
        }

        private void TsZoomThresholdDisplay_FallingThresholdChanged(BranelorDisplayControls.Common.DisplayIdent displayIdent)
        {
            if (displayIdent == null)
                return;

            SpikeTraceThresholdsViewModel displayedTrace = spikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            if (displayedTrace != null)
            {
                displayedTrace.FallingSpikeThreshold = spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.FallingSpikeThreshold;
                if (DetectorParameter.FallingThresholdValue.ContainsKey(displayIdent.HardwareID))
                {
                    // The same rule as the rising handler applies: only existing entries are
                    // overwritten before the recalculation.
                    DetectorParameter.FallingThresholdValue[displayIdent.HardwareID] = (decimal)spikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.FallingSpikeThreshold;

                    spikeDetector.RecalculateAndDrawSpikes();
                }
            }
            OnChanged(nameof(FallingAbsoluteThreshold));
        }

        public void ApplySpikeDetectorParametersToAllArrays()
        {
            spikeDetector.ApplySelectedSpikeDetectorToAllArrays();
        }

        public override void RefreshGui()
        {
            base.RefreshGui();
            SetThresholds();
        }

        public void ThresholdDetectionStatusChanged()
        {
            // The raw flags are passed here, without the ThresholdDetectionActive check that
            // SetThresholds applies.
            spikeDetectorDisplayVMI.ThresholdDetectionStatusChanged(DetectorParameter.RisingThreshold, DetectorParameter.FallingThreshold, DetectorParameter.RisingThresholdValue, DetectorParameter.FallingThresholdValue);
        }

        /// <summary>
        /// Sends the focused channel's two values, or 0 for each when no channel is focused or it
        /// has no entry.
        /// </summary>
        public void ApplyAbsoluteThreshold()
        {
            ((OfflineSpikeDetector)spikeDetector).ApplyAbsoluteThreshold(RisingAbsoluteThreshold, FallingAbsoluteThreshold); 
        }
    }
}
