/*
 * Binds a spike detector's per-array parameters to a WPF view. Most properties read and write the
 * SpikeDetectorParameter returned by spikeDetector.GetDetectorSettings(SelectedArray), so the same
 * property shows different data after SelectedArray changes; that is why its setter and RefreshGui
 * re-raise change notifications for the dependent properties. Time values are stored as long
 * integers and shown divided by 1000. Setters that affect detection follow a fixed order: write
 * the parameter, notify, recompute absolute thresholds from statistics where a standard deviation
 * factor or enable flag changed, then ask the detector to recalculate and redraw spikes. Derived
 * classes supply the threshold text and theme handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using CaldaNor;
using BranelorDisplayControls;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using NorneMex.Core.Instruments.Accessories;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Utilities;
using CyriVan;
using WpfTools.Binding;
using WpfTools.MVVM;

namespace CommonInstruments.CommonSpikeDetector
{
    public abstract class SpikeDetectorViewModelBase : ViewModelBase, IArraySpikeThresholds
    {
        /// <summary>
        /// Nearly every getter dereferences this, so it must be set before the view binds.
        /// </summary>
        protected SpikeDetectorBase spikeDetector;
        protected string userDefinedInstrumentName;
        /// <summary>
        /// Receives threshold status and re-estimation calls from Detection and RefreshGui.
        /// </summary>
        protected ISpikeDetectorDisplayViewModel spikeDetectorDisplayVMI;

        /// <summary>
        /// Backing fields for the spinner limits. They only raise change notifications and are not
        /// checked against the stored parameters.
        /// </summary>
        decimal preTriggerIncrement;
        decimal postTriggerIncrement;
        decimal manualThresholdMaximum, manualThresholdMinimum;
        decimal postTriggerMinimum, preTriggerMinimum;
        bool notEstimatingStatisticalValues;
        int selectedArray;

        public abstract string RisingThresholdValue { get; }
        public abstract string FallingThresholdValue { get; }
        public bool NotEstimatingStatisticalValues
        {
            get => notEstimatingStatisticalValues;
            set
            {
                notEstimatingStatisticalValues = value;
                OnChanged(nameof(NotEstimatingStatisticalValues));
            }
        }
        public string UserDefinedInstrumentName
        {
            // A null name falls back to "Spike Detector". Setting it also notifies the shortened
            // form, which is derived from it.
            get => userDefinedInstrumentName ?? "Spike Detector";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }
        }
        /// <summary>
        /// Cut to 16 characters with ellipses for narrow headings.
        /// </summary>
        public string ShortenedUserDefinedInstrumentName =>
            StringTools.TruncateWithEllipses(UserDefinedInstrumentName, 16);
        public MultiwellLayoutViewModel MultiwellLayoutViewModel { get; set; }
        public List<DetectionType> AvailableDetectionTypes { get; protected set;}
        public DetectionType Detection
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).Detection;
            // After storing the new type, it notifies the three visibility flags, since each
            // compares Detection with one type. It then passes the current enable flags and
            // threshold maps to the display, so the threshold lines follow the new mode.
            set { spikeDetector.GetDetectorSettings(SelectedArray).Detection = value; OnChanged("Detection"); OnChanged(nameof(IsAbsoluteThresholdApplicable)); OnChanged(nameof(IsThresholdApplicable)); OnChanged(nameof(IsSlopeApplicable)); spikeDetectorDisplayVMI.ThresholdDetectionStatusChanged(spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold, spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold, spikeDetector.GetDetectorSettings(SelectedArray).RisingThresholdValue, spikeDetector.GetDetectorSettings(SelectedArray).FallingThresholdValue); }
        }
        public decimal RisingStdDevValue
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).RisingStdDevFactor;
            // The factor is stored first because the calculation reads it. Only the rising
            // thresholds are recomputed (true, false), and spikes are then redrawn with them.
            set { spikeDetector.GetDetectorSettings(SelectedArray).RisingStdDevFactor = value; OnChanged(nameof(RisingStdDevValue)); spikeDetector.CalcAbsolutThresholdsFromStatistics(true, false); spikeDetector.RecalculateAndDrawSpikes(); }
        }
        public decimal FallingStdDevValue
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).FallingStdDevFactor;
            // Same order as the rising side, but only the falling thresholds are recomputed.
            set { spikeDetector.GetDetectorSettings(SelectedArray).FallingStdDevFactor = value; OnChanged(nameof(FallingStdDevValue)); spikeDetector.CalcAbsolutThresholdsFromStatistics(false, true); spikeDetector.RecalculateAndDrawSpikes(); }
        }
        public decimal DeadTime
        {
            // Stored as a long and shown divided by 1000, so the default 3000 reads as 3.0.
            get => (decimal)spikeDetector.GetDetectorSettings(SelectedArray).DeadTime / 1000.0M;
            // Values below 0.5, the same as DeadTimeMinimum, are ignored without notification.
            // Otherwise the value is multiplied by 1000 and truncated, so 1.2345 is stored as
            // 1234, and spikes are redrawn.
            set { if (value >= 0.5M && value != spikeDetector.GetDetectorSettings(SelectedArray).DeadTime) { spikeDetector.GetDetectorSettings(SelectedArray).DeadTime = (long)(value * 1000.0M); OnChanged(nameof(DeadTime)); spikeDetector.RecalculateAndDrawSpikes(); } }
        }
        public decimal DeadTimeIncrement { get; set; }
        public decimal DeadTimeMaximum { get; set; }
        public decimal DeadTimeMinimum { get; set; }

        public decimal MeasureTime
        {
            // Read from the shared settings rather than the selected array, so it is the same for
            // every array; the default 500000 shows as 500.
            get => (decimal)spikeDetector.SpikeDetectorSettings.MeasureTime / 1000;
            // The value is scaled by 1000 and truncated when stored; no redraw follows.
            set { if (spikeDetector.SpikeDetectorSettings.MeasureTime != value) { spikeDetector.SpikeDetectorSettings.MeasureTime = (long)(value * 1000); OnChanged(nameof(MeasureTime)); } }
        }

        public bool RisingThreshold
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold;
            // Turning the rising threshold on or off recomputes only the rising absolute
            // thresholds before redrawing.
            set { spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold = value; OnChanged(nameof(RisingThreshold)); spikeDetector.CalcAbsolutThresholdsFromStatistics(true, false); spikeDetector.RecalculateAndDrawSpikes(); }
        }
        public bool FallingThreshold
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold;
            set { spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold = value; OnChanged(nameof(FallingThreshold)); spikeDetector.CalcAbsolutThresholdsFromStatistics(false, true); spikeDetector.RecalculateAndDrawSpikes(); }
        }

        /// <summary>
        /// Limits for manual threshold entry; they only notify the view and do not clamp stored
        /// thresholds.
        /// </summary>
        public decimal ManualThresholdMaximum
        {
            get => manualThresholdMaximum;
            set { manualThresholdMaximum = value; OnChanged(nameof(ManualThresholdMaximum)); }
        }
        public decimal ManualThresholdMinimum
        {
            get => manualThresholdMinimum;
            set { manualThresholdMinimum = value; OnChanged(nameof(ManualThresholdMinimum)); }
        }

        public decimal PreTriggerIncrement
        {
            get => preTriggerIncrement;
            set { preTriggerIncrement = value; OnChanged(nameof(PreTriggerIncrement)); }
        }
        public decimal PreTriggerMaximum { get; set; }
        public decimal PreTriggerMinimum
        {
            get => preTriggerMinimum;
            set { preTriggerMinimum = value; OnChanged(nameof(PreTriggerMinimum)); }
        }

        public decimal PostTriggerIncrement
        {
            get => postTriggerIncrement;
            set { postTriggerIncrement = value; OnChanged(nameof(PostTriggerIncrement)); }
        }
        public decimal PostTriggerMaximum { get; set; }
        public decimal PostTriggerMinimum
        {
            get => postTriggerMinimum;
            set { postTriggerMinimum = value; OnChanged(nameof(PostTriggerMinimum)); }
        }

        public decimal PreTrigger
        {
            get => (decimal)spikeDetector.GetDetectorSettings(SelectedArray).PreTrigger / 1000.0M;
            // The scaled value is written first, so 1.5 is stored as 1500.
            // UpdateSpikeDetectorSettings then runs, so the detector picks up the new length
            // before spikes are recalculated and redrawn.
            set { spikeDetector.GetDetectorSettings(SelectedArray).PreTrigger = (long)(value * 1000.0M); OnChanged(nameof(PreTrigger)); spikeDetector.UpdateSpikeDetectorSettings(); spikeDetector.RecalculateAndDrawSpikes(); }
        }
        public decimal PostTrigger
        {
            get => (decimal)spikeDetector.GetDetectorSettings(SelectedArray).PostTrigger / 1000.0M;
            set { spikeDetector.GetDetectorSettings(SelectedArray).PostTrigger = (long)(value * 1000.0M); OnChanged(nameof(PostTrigger)); spikeDetector.UpdateSpikeDetectorSettings(); spikeDetector.RecalculateAndDrawSpikes(); }
        }

        public long MinSlopeRaiseTime
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeRaiseTime;
            // Rejects any value not strictly below MaxSlopeRaiseTime; with the defaults 100 and
            // 1000, setting 1000 throws. To shift the range upward set the maximum first, and to
            // shift it downward set the minimum first. No redraw follows.
            set { if (value >= MaxSlopeRaiseTime) throw new ArgumentOutOfRangeException("value", "Min slope rise time must be less than max slope rise time"); else spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeRaiseTime = value; OnChanged(nameof(MinSlopeRaiseTime)); }
        }
        public long MaxSlopeRaiseTime
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).MaxSlopeRaiseTime;
            // Mirrors the minimum check: the value must be strictly above MinSlopeRaiseTime.
            set { if (value <= MinSlopeRaiseTime) throw new ArgumentOutOfRangeException("value", "Max slope rise time must be higher than min slope rise time"); else spikeDetector.GetDetectorSettings(SelectedArray).MaxSlopeRaiseTime = value; OnChanged(nameof(MaxSlopeRaiseTime)); }
        }
        public SlopeDetectionType SlopeDetection
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).SlopeDetection;
            set { spikeDetector.GetDetectorSettings(SelectedArray).SlopeDetection = value; OnChanged(nameof(SlopeDetection)); }
        }
        /// <summary>Voltage slope amplitude threshold.</summary>
        public decimal MinSlopeAmplitude
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeAmplitude;
            set { spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeAmplitude = value; OnChanged(nameof(MinSlopeAmplitude)); }
        }

        /// <summary>Voltage slope standard deviation.</summary>
        public decimal MinSlopeStdDev
        {
            get => spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeStdDev;
            set { spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeStdDev = value; OnChanged(nameof(MinSlopeStdDev)); }
        }
        /// <summary>
        /// For any one Detection at most one of these three flags is true, so only the matching
        /// panel is shown.
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsAbsoluteThresholdApplicable => spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.ManualThreshold;
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsThresholdApplicable => spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.Threshold;
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsSlopeApplicable => spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.Slope;
        /// <summary>
        /// True when more than one detector entry exists. The setter stores nothing and only raises
        /// the notification, so bindings re-read Count.
        /// </summary>
        public bool MultiArrayLayout
        {
            get => spikeDetector.SpikeDetectorSettings.Count > 1;
            set { OnChanged(nameof(MultiArrayLayout)); }
        }
        /// <summary>
        /// With several arrays the button applies to the selected well; otherwise it applies to
        /// all.
        /// </summary>
        public string ContentApplyAbsoluteThresholdToAllButton => (MultiArrayLayout) ? "Apply to well" : "Apply to all";
        /// <summary>
        /// Both automatic and manual threshold modes count as threshold detection; Slope does not.
        /// </summary>
        public bool ThresholdDetectionActive => (spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.Threshold ||
            spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.ManualThreshold);

        /// <summary>
        /// The interface gets the per-channel threshold maps of the selected array, while the
        /// public string properties of the same name are left to derived classes.
        /// </summary>
        Dictionary<int, decimal> IArraySpikeThresholds.RisingThresholdValue => spikeDetector.GetDetectorSettings(SelectedArray).RisingThresholdValue;
        Dictionary<int, decimal> IArraySpikeThresholds.FallingThresholdValue => spikeDetector.GetDetectorSettings(SelectedArray).FallingThresholdValue;

        /// <summary>
        /// Called when thresholds change outside this view model, so the enable flag and its text
        /// are read again.
        /// </summary>
        public void RisingThresholdChanged()
        {
            OnChanged(nameof(RisingThreshold));
            OnChanged(nameof(RisingThresholdValue));
        }
        public void FallingThresholdChanged()
        {
            OnChanged(nameof(FallingThreshold));
            OnChanged(nameof(FallingThresholdValue));
        }
        /// <summary>
        /// Passes on whether only the selected array or all arrays should have their statistics
        /// measured again.
        /// </summary>
        public void RemeasureStatistics(bool forAllArrays) => spikeDetector.RemeasureStatisticalValues(forAllArrays);

        public int SelectedArray
        {
            get { return selectedArray; }
            // Changing the array changes which parameter set every getter reads, so each
            // array-dependent property is notified. MultiArrayLayout and the button text depend on
            // Count rather than on the selection and are not notified here.
            set { selectedArray = value; OnChanged(nameof(SelectedArray)); OnChanged(nameof(Detection)); OnChanged(nameof(IsAbsoluteThresholdApplicable)); OnChanged(nameof(IsThresholdApplicable)); OnChanged(nameof(IsSlopeApplicable)); OnChanged(nameof(RisingStdDevValue)); OnChanged(nameof(FallingStdDevValue)); OnChanged(nameof(DeadTime)); OnChanged(nameof(MeasureTime)); OnChanged(nameof(RisingThreshold)); OnChanged(nameof(FallingThreshold));
                OnChanged(nameof(RisingThresholdValue)); OnChanged(nameof(FallingThresholdValue)); OnChanged(nameof(PreTrigger)); OnChanged(nameof(PostTrigger)); OnChanged(nameof(MinSlopeRaiseTime)); OnChanged(nameof(MaxSlopeRaiseTime)); OnChanged(nameof(SlopeDetection)); OnChanged(nameof(MinSlopeAmplitude)); OnChanged(nameof(MinSlopeStdDev));
            }
        }

        /// <summary>
        /// Shortcut for derived classes to the parameters of the selected array.
        /// </summary>
        protected SpikeDetectorParameter DetectorParameter => spikeDetector.GetDetectorSettings(SelectedArray);

        /// <summary>
        /// Notifies every bound property, then asks the display to estimate thresholds again before
        /// passing it the selected array's enable flags and threshold maps.
        /// </summary>
        public virtual void RefreshGui()
        {
            OnChanged(nameof(MultiArrayLayout));
            OnChanged(nameof(ContentApplyAbsoluteThresholdToAllButton));
            OnChanged(nameof(SelectedArray));
            OnChanged(nameof(Detection));
            OnChanged(nameof(IsAbsoluteThresholdApplicable));
            OnChanged(nameof(IsThresholdApplicable));
            OnChanged(nameof(IsSlopeApplicable));
            OnChanged(nameof(DeadTime));
            OnChanged(nameof(MeasureTime));
            OnChanged(nameof(RisingThreshold));
            OnChanged(nameof(FallingThreshold));
            OnChanged(nameof(RisingThresholdValue));
            OnChanged(nameof(FallingThresholdValue));
            OnChanged(nameof(PreTrigger));
            OnChanged(nameof(PostTrigger));
            OnChanged(nameof(MinSlopeRaiseTime));
            OnChanged(nameof(MaxSlopeRaiseTime));
            OnChanged(nameof(SlopeDetection));
            OnChanged(nameof(MinSlopeAmplitude));
            OnChanged(nameof(MinSlopeStdDev));
            OnChanged(nameof(FallingThresholdValue));
            OnChanged(nameof(RisingThresholdValue));
            spikeDetectorDisplayVMI.NewEstimationOfSpikeThresholds();
            spikeDetectorDisplayVMI.ThresholdDetectionStatusChanged(spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold, spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold, spikeDetector.GetDetectorSettings(SelectedArray).RisingThresholdValue, spikeDetector.GetDetectorSettings(SelectedArray).FallingThresholdValue);
        }

        protected SpikeDetectorViewModelBase()
        {
            // These go through the property setters, so change notifications fire during
            // construction. The limits use the same scaled units as PreTrigger and PostTrigger:
            // the defaults 1000 and 2000 show as 1 and 2, inside the ranges 0 to 5 and 1 to 15.
            PreTriggerIncrement = 1M;
            PostTriggerIncrement = 1M;
            PreTriggerMaximum = 5M;
            PreTriggerMinimum = 0M;
            PostTriggerMaximum = 15M;
            PostTriggerMinimum = 1M;

            // The dead time minimum of 0.5 matches the lower bound the DeadTime setter enforces.
            DeadTimeIncrement = 0.1M;
            DeadTimeMaximum = 50M;
            DeadTimeMinimum = 0.5M;
        }

        public abstract void ThemeChanged(Theme oldTheme, Theme newTheme);
    }
}
