/*
 * Exposes a spike sorter's name and display view model to WPF. The display view model is built
 * from the sorter's settings, or from fresh default settings when no sorter is given.
 */
using BranelorDisplayControls.SpikeSorterDisplay;
using BranelorDisplayControls.SpikeSorterDisplay.ViewModel;
using NorneMex.Core.Instruments.Accessories;
using CaldaNor;

namespace CommonInstruments.CommonSpikeSorter
{
    public class SpikeSorterViewModel : WpfTools.MVVM.ViewModelBase
    {
        public SpikeSorterDisplayViewModel spikeSorterDisplayViewModel;

        string userDefinedInstrumentName;
        public string UserDefinedInstrumentName
        {
            get => userDefinedInstrumentName ?? "Spike Sorter";
            set
            {
                userDefinedInstrumentName = value;

                OnChanged(nameof(UserDefinedInstrumentName));
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }
        }
        /// <summary>
        /// Cut to 16 characters; setting the full name also notifies this property.
        /// </summary>
        public string ShortenedUserDefinedInstrumentName =>
            StringTools.Truncate(UserDefinedInstrumentName, 16);

        /// <summary>
        /// With no sorter, default display settings and a fixed name are used. Otherwise the
        /// display view model is built from the sorter's own display settings and the name stays
        /// null, so the getter shows "Spike Sorter".
        /// </summary>
        public SpikeSorterViewModel(SpikeSorterBase spikeSorterBase)
        {
            if (spikeSorterBase == null)
            {
                spikeSorterDisplayViewModel = new SpikeSorterDisplayViewModel(new SpikeSorterDisplaySettings());
                userDefinedInstrumentName = "BRANELOR Spike Sorter";
            }
            else
            {
                spikeSorterDisplayViewModel = new SpikeSorterDisplayViewModel(spikeSorterBase.SpikeSorterSettings.SpikeSorterDisplaySettings);
            }
        }
    }
}
