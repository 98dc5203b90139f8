using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using GalteLio.Parameter;

namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// View model of the display of the sweep parameters: the parameters that can be shown (with the
    /// paired-pulse ratios when there are two regions of interest) and the channel chosen for export.
    /// </summary>
    public class SweepAnalyzerParameterDisplayViewModel : DisplayViewModelBase
    {
        /// <summary>
        /// The first ratio parameter of a paired pulse.
        /// </summary>
        private const EnSweepAnalyzerParameter FirstPairedPulseParameter = EnSweepAnalyzerParameter.PairedPulseMinimum;

        /// <summary>
        /// Creates the view model for one region of interest without settings (to preview the control).
        /// </summary>
        public SweepAnalyzerParameterDisplayViewModel() : this(1, new SweepAnalyzerParameterDisplaySettings())
        {
        }

        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="numberOfRois">number of regions of interest per channel</param>
        /// <param name="settings">the display settings</param>
        public SweepAnalyzerParameterDisplayViewModel(int numberOfRois, SweepAnalyzerParameterDisplaySettings settings)
        {
            Settings = settings;
            SweepAnalyzerParameterOverviewDisplayViewModel = new OverviewDisplayViewModel();
            SweepAnalyzerParameterZoomDisplayViewModel = new SweepAnalyzerParameterZoomDisplayViewModel();
            SetNumberOfRois(numberOfRois);
        }

        /// <summary>
        /// Raised when a channel was chosen for export or no longer is: (chosen, channel display, channel name).
        /// </summary>
        public event Action<Tuple<bool, DisplayIdent, string>> EvtChannelSelectedForExport;

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public SweepAnalyzerParameterDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the number of regions of interest per channel.
        /// </summary>
        public int NumberOfRois { get; private set; }

        /// <summary>
        /// Gets the parameters that can be shown, in the order of the analyzer parameters.
        /// </summary>
        public List<ParameterInfo> ParametersList { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel SweepAnalyzerParameterOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display.
        /// </summary>
        public SweepAnalyzerParameterZoomDisplayViewModel SweepAnalyzerParameterZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array.
        /// </summary>
        /// <param name="reinitialize">true to start anew with the layout</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="meaLayout">the MEA layout</param>
        /// <param name="numberOfRois">number of regions of interest per channel</param>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout, int numberOfRois)
        {
            if (reinitialize && meaLayout != null)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
            }

            SetNumberOfRois(numberOfRois);
        }

        /// <summary>
        /// Chooses a channel for export, or no longer.
        /// </summary>
        /// <param name="selected">true if the channel is chosen</param>
        /// <param name="displayIdent">the channel display</param>
        /// <param name="channelName">the name of the channel</param>
        public void SelectChannelForExport(bool selected, DisplayIdent displayIdent, string channelName)
        {
            EvtChannelSelectedForExport?.Invoke(Tuple.Create(selected, displayIdent, channelName));
        }

        /// <summary>
        /// Removes the parameters shown.
        /// </summary>
        public void ClearAllData()
        {
            SweepAnalyzerParameterZoomDisplayViewModel.ClearData();
        }

        private void SetNumberOfRois(int numberOfRois)
        {
            NumberOfRois = numberOfRois;
            ParametersList = Enum.GetValues(typeof(EnSweepAnalyzerParameter)).Cast<EnSweepAnalyzerParameter>()
                .Where(parameter => numberOfRois == 2 || parameter < FirstPairedPulseParameter)
                .Select(parameter => new ParameterInfo(NameOf(parameter), new List<EnSweepAnalyzerParameter> { parameter }))
                .ToList();
            OnChanged(nameof(ParametersList));
        }

        private static string NameOf(EnSweepAnalyzerParameter parameter)
        {
            var description = (ParameterDescription)Attribute.GetCustomAttribute(typeof(EnSweepAnalyzerParameter).GetField(parameter.ToString()), typeof(ParameterDescription));
            return description != null ? description.NameForExport : parameter.ToString();
        }
    }
}
