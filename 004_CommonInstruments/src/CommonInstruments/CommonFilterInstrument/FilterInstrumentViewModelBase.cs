/*
 * Exposes the filter settings of a FilterInstrumentBase to a WPF view as bindable properties. Each
 * property reads and writes the parameter set that filterInstrument.GetFilterParameter returns for
 * SelectedArray. A typical setter compares the new value with the stored one, writes it, raises
 * OnChanged for itself and for any flag or text property derived from it, and then calls
 * RecalculateAndDrawFilteredData so the displayed data follows the change. Frequency choices come
 * from fixed ascending tables, and the search helpers pick entries below half of
 * SignalSampleFrequency. A change of sample frequency first clamps the selected cutoff and then
 * hands the new limits to FilterSettings for every filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Branelor.DspFilterNet;
using CaldaNor;
using LorreNia.BranelorFilterInstrument;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using CyriVan;
using WpfTools.Binding;
using WpfTools.MVVM;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// view model of filter instrument
    /// </summary>
    public abstract class FilterInstrumentViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Data visulisation control
        /// </summary>
        public MultiwellLayoutViewModel MultiwellLayoutViewModel { get; set; }

        /// <summary>
        /// name of this user interface, is written to csv file
        /// </summary>
        public string UserDefinedInstrumentName
        {
            // A null name, which is the state after construction because neither constructor sets
            // the field, reads as "Filter", so the shortened name is never built from null.
            get => userDefinedInstrumentName ?? "Filter";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                // ShortenedUserDefinedInstrumentName is computed from this property, so it has to
                // be announced here as well or its bindings keep the old text.
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }
        }

        /// <summary>
        /// limited user defined name
        /// </summary>
        public string ShortenedUserDefinedInstrumentName => StringTools.Truncate(UserDefinedInstrumentName, 16);

        /// <summary>
        /// if true multiple filter arrays are available due to the more than one headstage connected
        /// </summary>
        public bool MultiArrayLayout
        {
            // Derived from the number of filter parameter sets the instrument holds: two or more
            // give the multi-array layout.
            get => filterInstrument.FilterSettings.Count > 1;
            set
            {
                // The assigned value is ignored; an assignment only makes bindings re-read this
                // property and its inverse SingleArrayLayout after FilterSettings has changed.
                OnChanged(nameof(MultiArrayLayout));
                OnChanged(nameof(SingleArrayLayout));
            }
        }

        /// <summary>
        /// <see cref="MultiArrayLayout"/> for single filter arrays
        /// </summary>
        public bool SingleArrayLayout => !MultiArrayLayout;

        /// <summary>
        /// currently selected filter array
        /// </summary>
        public int SelectedArray
        {
            get => selectedArray;
            set
            {
                // Every filter property below reads the parameter set at this index, so changing
                // it changes what all of them return without touching the instrument.
                selectedArray = value;
                //Enable or disable gui switches based on the currently selected array
                OnChanged(nameof(SelectedArray));
                OnChanged(nameof(IsPassTypeApplicable));
                OnChanged(nameof(IsResonatorFrequencyApplicable));
                OnChanged(nameof(IsRippleApplicable));
                OnChanged(nameof(IsCutoffFrequencyApplicable));
                OnChanged(nameof(IsPassBandApplicable));
                OnChanged(nameof(IsOrderApplicable));
                // The values are re-announced too, since each getter now reads the parameter set
                // at the new index; nothing is recalculated because no parameter changed.
                OnChanged(nameof(SelectedFilterFamilyType));
                OnChanged(nameof(SelectedFilterPassType));
                OnChanged(nameof(SelectedPassBand));
                OnChanged(nameof(Order));
                OnChanged(nameof(CutoffFrequency));
                OnChanged(nameof(ResonanceFrequency));
                OnChanged(nameof(RippleDb));
            }
        }

        /// <summary>
        /// multi-well or multi-head
        /// </summary>
        public EnSolneNorGroupMode SolneNorGroupMode { get; set; } = EnSolneNorGroupMode.Unknown;

        /// <summary>
        /// multi-well or multi-head
        /// </summary>
        public enum EnSolneNorGroupMode
        {
            /// <summary>
            /// Initial value of SolneNorGroupMode; ApplyToAllText gives an empty string for it, as
            /// for SingleGroup.
            /// </summary>
            Unknown,
            /// <summary>
            /// none
            /// </summary>
            SingleGroup,
            /// <summary>
            /// headstage
            /// </summary>
            MultiHeadstage,
            /// <summary>
            /// well
            /// </summary>
            MultiWell
        }

        /// <summary>
        /// text for apply-to-all-button
        /// </summary>
        public string ApplyToAllText
        {
            get
            {
                // Only the two multi modes produce a button label; the other cases and any value
                // outside the enum yield an empty string.
                switch (SolneNorGroupMode)
                {
                    case EnSolneNorGroupMode.Unknown: return string.Empty;
                    case EnSolneNorGroupMode.SingleGroup: return string.Empty;
                    case EnSolneNorGroupMode.MultiHeadstage: return "Apply to all headstages";
                    case EnSolneNorGroupMode.MultiWell: return "Apply to all wells";
                    default: return string.Empty;
                }
            }
        }


        //=== FILTER DESIGN
        public static readonly int[] OrderSelection = { 1, 2, 4, 6 };
        /// <summary>
        /// Offered ripple values in dB; (decimal) .5 is 0.5.
        /// </summary>
        public static readonly decimal[] RippleDbSelection = { (decimal) .5, 1.0m, 2.0m, 3.0m };
        public static readonly decimal[] ResonatorFrequencySelection = { 50, 60 };
        /// <summary>
        /// Kept in ascending order: FindClosestHighpass, IncrementCutoffFrequency and
        /// DecrementCutoffFrequency walk it from a high index downwards and take the first entry
        /// below half the sample frequency, which is the largest allowed entry only because of this
        /// order.
        /// </summary>
        public static readonly decimal[] HighPassFrequencySelection = new decimal[]{
            (decimal)0.01,
            (decimal).1,
            1,
            3,
            5,
            10,
            20,
            50,
            100,
            200,
            300,
            400,
            500,
            600,
            1000,
            3000,
            4000,
            5000,
        };
        /// <summary>
        /// Also ascending, for the same downward searches; at the default sample frequency of 50000
        /// the limit is 25000, so every entry up to 6000 is allowed.
        /// </summary>
        public static readonly decimal[] LowPassFrequencySelection = new decimal[] {
            5, 6, 7, 8, 9, 10,
            11, 12, 13, 14, 15,
            20, 30, 40, 50,
            100, 200, 300, 400, 500,
            1000, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000
            };

        /// <summary>
        /// all available filter families
        /// </summary>
        public List<FilterFamilyTypeVM> AvailableFilterFamilyTypes { get; } = new List<FilterFamilyTypeVM>
        {
            new Bessel(),
            new Butterworth(),
            new ChebyshevTypeI(),
            new Notch()
        };

        private FamilyType CurrentFilterFamilyType
        {
            // Reads and writes go straight to the parameter set of SelectedArray, so a family
            // chosen here affects only that array.
            get => filterInstrument.GetFilterParameter(SelectedArray).FilterFamilyType;
            set => filterInstrument.GetFilterParameter(SelectedArray).FilterFamilyType = value;
        }

        /// <summary>
        /// currently selected filter family, one selection valid for all filters
        /// </summary>
        public FilterFamilyTypeVM SelectedFilterFamilyType
        {
            // The stored enum value is turned into a view-model object by
            // FilterFamilyTypeVmFactory on every read; only the enum itself is kept in the
            // parameter set.
            get => FilterFamilyTypeVmFactory.GetFilterFamilyTypeVM(CurrentFilterFamilyType);
            set
            {
                // Selecting the family already in effect does nothing, so writing back the same
                // item causes no recalculation; value must not be null because its Type is read.
                if (CurrentFilterFamilyType != value.Type)
                {
                    CurrentFilterFamilyType = value.Type;
                    OnChanged(nameof(SelectedFilterFamilyType));
                    // The applicability flags all depend on the family, so they are re-announced
                    // before the filter is recalculated.
                    OnChanged(nameof(IsPassTypeApplicable));
                    OnChanged(nameof(IsResonatorFrequencyApplicable));
                    OnChanged(nameof(IsRippleApplicable));
                    OnChanged(nameof(IsCutoffFrequencyApplicable));
                    OnChanged(nameof(IsPassBandApplicable));
                    OnChanged(nameof(IsOrderApplicable));
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// all available filter types
        /// </summary>
        public List<FilterTypeVM> AvailableFilterPassTypes { get; } = new List<FilterTypeVM>
        {
            new LowPassType(),
            new HighPassType(),
            new BandPassType()
        };

        private FilterType CurrentFilterPassType
        {
            // Like CurrentFilterFamilyType, this acts on the parameter set of SelectedArray only.
            get => filterInstrument.GetFilterParameter(SelectedArray).FilterPassType;
            set => filterInstrument.GetFilterParameter(SelectedArray).FilterPassType = value;
        }

        /// <summary>
        /// currently selected filter pass type
        /// </summary>
        public FilterTypeVM SelectedFilterPassType
        {
            get => FilterTypeVmFactory.GetFilterTypeVM(CurrentFilterPassType);
            set
            {
                // Same guard as the family setter: an unchanged pass type causes no notification
                // and no recalculation.
                if (CurrentFilterPassType != value.Type)
                {
                    CurrentFilterPassType = value.Type;

                    //today, there is one filter for each channel with same settings
                    bool doForAll = IsCutoffFrequencyApplicable;

                    //Save and reset current frequency
                    if (doForAll)
                    {
                        // After a switch to high-pass or low-pass the current cutoff may not be an
                        // entry of the new table; CheckCutoffFrequency moves it to the nearest
                        // entry there, and that assignment goes through CutoffFrequency and
                        // recalculates on its own. Other pass types keep the stored cutoff.
                        switch (CurrentFilterPassType)
                        {
                            case FilterType.HighPass: CheckCutoffFrequency(HighPassFrequencySelection, CutoffFrequency); break;
                            case FilterType.LowPass: CheckCutoffFrequency(LowPassFrequencySelection, CutoffFrequency); break;
                        }
                    }

                    OnChanged(nameof(SelectedFilterPassType));
                    // RefreshGui re-announces every bound property, which covers the flags that
                    // depend on the pass type and a cutoff that may have just been moved.
                    RefreshGui();
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// filter order
        /// </summary>
        public int Order
        {
            get => filterInstrument.GetFilterParameter(SelectedArray).Order;
            set
            {
                // Recalculates only when the order really changes.
                if (filterInstrument.GetFilterParameter(SelectedArray).Order != value)
                {
                    filterInstrument.GetFilterParameter(SelectedArray).Order = value;
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// cutoff freuqency current display
        /// </summary>
        public decimal CutoffFrequency
        {
            get => filterInstrument.GetFilterParameter(SelectedArray).Frequency;
            set
            {
                // Equal values are ignored, so snapping or clamping to the value already in place
                // costs no recalculation.
                if (filterInstrument.GetFilterParameter(SelectedArray).Frequency != value)
                {
                    filterInstrument.GetFilterParameter(SelectedArray).Frequency = value;
                    OnChanged(nameof(CutoffFrequency));
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// set frequency to closest in array
        /// </summary>
        /// <param name="frequencies"></param>
        /// <param name="currentFrequency"></param>
        public void CheckCutoffFrequency(decimal[] frequencies, decimal currentFrequency)
        {
            // Array.IndexOf gives -1 for an absent value. An entry at index 0 still runs the
            // search, which finds it again with difference 0, and the CutoffFrequency setter then
            // ignores the unchanged value.
            if (Array.IndexOf(frequencies, currentFrequency) > 0)
            {
                //already ok
                return;
            }

            int closestIndex = 0;
            decimal closestDifference = decimal.MaxValue;
            // Linear scan for the smallest absolute difference; the strict comparison keeps the
            // earlier entry on ties. Example with HighPassFrequencySelection and 250: 200 and 300
            // are both 50 away, so 200 is chosen.
            for (int i = 0; i < frequencies.Length; i++)
            {
                if (Math.Abs(frequencies[i] - currentFrequency) < closestDifference)
                {
                    closestIndex = i;
                    closestDifference = Math.Abs(frequencies[i] - currentFrequency);
                }
            }

            // Assigning through the property raises OnChanged and recalculates the filtered data
            // when the value differs.
            CutoffFrequency = frequencies[closestIndex];
        }

        /// <summary>
        /// maximal possible cutoff for given sample frequency
        /// lowpass & notch: closest to half sample frequency, but smaller than
        /// </summary>
        /// <returns></returns>
        public decimal MaximalPossibleCutoffFrequency()
        {
            // Only high-pass and low-pass have a table-based ceiling; every other pass type gives
            // zero, and the SignalSampleFrequency setter consults this only when a cutoff is
            // applicable.
            switch (CurrentFilterPassType)
            {
                case FilterType.HighPass:
                    return FindClosestHighpass(SignalSampleFrequency);
                case FilterType.LowPass:
                    return FindClosestLowpass(SignalSampleFrequency);
                default:
                    return decimal.Zero;
            }
        }

        /// <summary>
        /// highest highpass frequency below half the sample frequency
        /// </summary>
        private decimal FindClosestHighpass(decimal sampleFrequency)
        {
            // Example: at a sample frequency of 1000 the limit is 500; 5000 down to 600 fail, 500
            // is not strictly below 500, so 400 is returned. Zero comes back only when even the
            // first entry, 0.01, is not below the limit.
            for (int i = HighPassFrequencySelection.Length - 1; i >= 0; i--)
            {
                if (HighPassFrequencySelection[i] < sampleFrequency / 2)
                {
                    return HighPassFrequencySelection[i];
                }
            }

            return decimal.Zero;
        }

        /// <summary>
        /// highest lowpass frequency below half the sample frequency
        /// </summary>
        private decimal FindClosestLowpass(decimal sampleFrequency)
        {
            // Example: at 50000 the limit is 25000 and the last entry, 6000, qualifies at once; at
            // 1000, 500 fails the strict test and 400 is returned.
            for (int i = LowPassFrequencySelection.Length - 1; i >= 0; i--)
            {
                if (LowPassFrequencySelection[i] < sampleFrequency / 2)
                {
                    return LowPassFrequencySelection[i];
                }
            }

            return decimal.Zero;
        }

        /// <summary>
        /// band with the highest upper cutoff below half the sample frequency
        /// </summary>
        private FilterBandVM FindClosestBand(decimal sampleFrequency)
        {
            // FilterBands is not ordered by frequency, so every band is checked and the one with
            // the highest upper cutoff still below half the sample frequency wins. Example: at 100
            // the limit is 50, Gamma (upper 120) is skipped and Beta (upper 30) is returned; at
            // 50000 Gamma is returned.
            decimal halfSampleFrequency = sampleFrequency / 2;
            decimal highestUpperCutoff = decimal.Zero;
            int index = -1;
            for (int i = 0; i < FilterBands.Length; i++)
            {
                FilterBandVM band = FilterBands[i];
                if (band.UpperCutoffFrequency < halfSampleFrequency && highestUpperCutoff < band.UpperCutoffFrequency)
                {
                    index = i;
                    highestUpperCutoff = band.UpperCutoffFrequency;
                }
            }

            return FilterBands[index];
        }
        
        /// <summary>
        /// increment cutoff frequency value in frequency array
        /// pos: lowpass & notch: closest to half sample frequency, but smaller than, highpass: closest possible option
        /// </summary>
        /// <returns></returns>
        public decimal IncrementCutoffFrequency(decimal currentCutoffFrequency)
        {
            // Steps one entry up in the table of the current pass type, then walks down until an
            // entry is below half the sample frequency, so the result never exceeds that limit.
            // Example, low-pass at 1000: 300 steps to 400, which is below 500 and returned; 400
            // steps to 500, which fails, so the walk falls back to 400 and the value stays.
            switch (CurrentFilterPassType)
            {
                case FilterType.HighPass:
                    {
                        // current is not in array. Return closest value.
                        int indexOfCurrent = Array.IndexOf(HighPassFrequencySelection, currentCutoffFrequency);
                        int index = indexOfCurrent;

                        // current is last. Return it untouched
                        if (indexOfCurrent < 0 ||
                            indexOfCurrent == HighPassFrequencySelection.Length - 1)
                        {
                            // A value not in the table, like the last entry, starts the walk at
                            // the top, so the result is the highest allowed entry.
                            index = HighPassFrequencySelection.Length - 1;
                        }
                        else
                        {
                            index++;
                        }

                        for (int i = index; i >= 0; i--)
                        {
                            if (HighPassFrequencySelection[i] < SignalSampleFrequency / 2)
                            {
                                return HighPassFrequencySelection[i];
                            }
                        }

                        // Reached when no entry is below the limit; control leaves the switch for
                        // the shared fallback at the end.
                        break;
                    }
                case FilterType.LowPass:
                    {
                        // current is not in array. Return closest value.
                        int indexOfCurrent = Array.IndexOf(LowPassFrequencySelection, currentCutoffFrequency);
                        int index = indexOfCurrent;

                        // current is last. Return it untouched
                        if (indexOfCurrent < 0 ||
                            indexOfCurrent == LowPassFrequencySelection.Length - 1)
                        {
                            // Same start rule as the high-pass case: absent or last values begin
                            // at the top of the low-pass table.
                            index = LowPassFrequencySelection.Length - 1;
                        }
                        else
                        {
                            index++;
                        }

                        for (int i = index; i >= 0; i--)
                        {
                            if (LowPassFrequencySelection[i] < SignalSampleFrequency / 2)
                            {
                                return LowPassFrequencySelection[i];
                            }
                        }

                        break;

                    }
            }

            // Used for pass types other than high-pass and low-pass and when no entry fits; new
            // decimal(1, 0, 0, false, 2) is 1 with scale 2, that is 0.01.
            return new decimal(1, 0, 0, false, 2);
        }

        /// <summary>
        /// decrement cutoff frequency value in frequency array
        /// pos: lowpass & notch: closest to half sample frequency, but smaller than, highpass: closest possible option
        /// </summary>
        /// <returns></returns>
        public decimal DecrementCutoffFrequency(decimal currentCutoffFrequency)
        {
            // Mirrors IncrementCutoffFrequency one step lower; a value not in the table or already
            // at index 0 starts the walk at index 0. Example, low-pass at 1000: current 400 gives
            // 300; current 5000 starts at 4500 and descends to 400, the first entry below 500.
            switch (CurrentFilterPassType)
            {
                case FilterType.HighPass:
                    {
                        // current is not in array. Return closest value.
                        int indexOfCurrent = Array.IndexOf(HighPassFrequencySelection, currentCutoffFrequency);
                        int index = indexOfCurrent;

                        if (indexOfCurrent <= 0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index--;
                        }

                        for (int i = index; i >= 0; i--)
                        {
                            if (HighPassFrequencySelection[i] < SignalSampleFrequency / 2)
                            {
                                return HighPassFrequencySelection[i];
                            }
                        }

                        // No value found return the first value in the array
                        return HighPassFrequencySelection[0];
                    }
                case FilterType.LowPass:
                    {
                        // current is not in array. Return closest value.
                        int indexOfCurrent = Array.IndexOf(LowPassFrequencySelection, currentCutoffFrequency);
                        int index = indexOfCurrent;

                        if (indexOfCurrent <= 0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index--;
                        }

                        for (int i = index; i >= 0; i--)
                        {
                            if (LowPassFrequencySelection[i] < SignalSampleFrequency / 2)
                            {
                                return LowPassFrequencySelection[i];
                            }
                        }
                        
                        // When even the first entry is not below the limit, that first entry is
                        // returned anyway, whereas IncrementCutoffFrequency falls back to 0.01.
                        return LowPassFrequencySelection[0];
                    }
            }

            // Reached only for pass types other than high-pass and low-pass, since both cases
            // above return; gives 0.01 like IncrementCutoffFrequency.
            return new decimal(1, 0, 0, false, 2);
        }

        /// <summary>
        /// Bandpass & band stop
        /// all available pass bands
        /// </summary>
        public List<FilterBandVM> AvailablePassBands { get; } = FilterBands.ToList();

        /// <summary>
        /// alpha, beta, gamma, delta or theta
        /// </summary>
        public static readonly FilterBandVM[] FilterBands = new FilterBandVM[]
        {
            new FilterBandVM("Alpha", 8, 13),
            new FilterBandVM("Beta", 13, 30),
            new FilterBandVM("Gamma", 30, 120),
            new FilterBandVM("Delta", (decimal) 0.5, 4),
            new FilterBandVM("Theta", 4, 8)
        };

        /// <summary>
        /// currently selected pass band
        /// </summary>
        public FilterBandVM SelectedPassBand
        {
            get
            {
                // Looks for a band whose IsCompatible accepts the stored frequency and bandwidth;
                // AvailablePassBands is a copy of FilterBands, so index 0 is Alpha.
                var position = AvailablePassBands.FindIndex(e => e.IsCompatible(filterInstrument.GetFilterParameter(SelectedArray).Frequency, filterInstrument.GetFilterParameter(SelectedArray).Bandwidth));
                if (position < 0)
                {
                    // For a band-stop filter whose stored values match no band, the getter itself
                    // writes Alpha's central frequency and bandwidth into the parameter set,
                    // without OnChanged or recalculation; other pass types keep their values and
                    // merely display Alpha.
                    if (filterInstrument.GetFilterParameter(SelectedArray).FilterPassType == FilterType.BandStop)
                    {
                        filterInstrument.GetFilterParameter(SelectedArray).Frequency = AvailablePassBands[0].CentralFrequency;
                        filterInstrument.GetFilterParameter(SelectedArray).Bandwidth = AvailablePassBands[0].Bandwidth;
                    }

                    position = 0;
                }

                return AvailablePassBands[position];
            }
            set
            {
                // Writes the band's central frequency and bandwidth only when the stored pair is
                // not compatible with it, so re-selecting the shown band does nothing.
                if (!value.IsCompatible(filterInstrument.GetFilterParameter(SelectedArray).Frequency, filterInstrument.GetFilterParameter(SelectedArray).Bandwidth))
                {
                    filterInstrument.GetFilterParameter(SelectedArray).Frequency = value.CentralFrequency;
                    filterInstrument.GetFilterParameter(SelectedArray).Bandwidth = value.Bandwidth;
                    OnChanged(nameof(SelectedPassBand));
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// text representation of resonance frequency
        /// </summary>
        public string ResonanceFrequency
        {
            get
            {
                // Formatted with the en-US culture, so the decimal separator is a dot on every
                // system locale; the culture object is created on each read.
                return filterInstrument.GetFilterParameter(SelectedArray).ResonanceFrequency.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
            }
        }

        /// <summary>
        /// resonance frequency that is evaluated by view
        /// </summary>
        public decimal ResonanceFrequencyValue
        {
            set
            {
                // Write-only counterpart of ResonanceFrequency: the view writes the number here
                // and reads the text, so OnChanged is raised for the text property.
                if (filterInstrument.GetFilterParameter(SelectedArray).ResonanceFrequency != value)
                {
                    filterInstrument.GetFilterParameter(SelectedArray).ResonanceFrequency = value;
                    OnChanged(nameof(ResonanceFrequency));
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// text representation of ripple
        /// </summary>
        public string RippleDb
        {
            get
            {
                // Uses the same fixed en-US formatting as ResonanceFrequency.
                return filterInstrument.GetFilterParameter(SelectedArray).RippleDb.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
            }
        }

        /// <summary>
        /// ripple that is evaluated by view
        /// </summary>
        public decimal RippleDbValue
        {
            set
            {
                // Same pattern as ResonanceFrequencyValue: compare, store, announce the text
                // property, recalculate.
                if (filterInstrument.GetFilterParameter(SelectedArray).RippleDb != value)
                {
                    filterInstrument.GetFilterParameter(SelectedArray).RippleDb = value;
                    OnChanged(nameof(RippleDb));
                    filterInstrument.RecalculateAndDrawFilteredData();
                }
            }
        }

        /// <summary>
        /// signal sampling frequency
        /// called by acquisition server instrument
        /// </summary>
        public decimal SignalSampleFrequency
        {
            get => signalSamplingFrequency;
            set
            {
                // The comparison is taken before the field is overwritten; writing the same value
                // stores it again but skips all of the adjustment below.
                var doRecalc = signalSamplingFrequency != value;
                signalSamplingFrequency = value;

                // When the rate really changes, the selected array's cutoff is clamped first; then
                // FilterSettings receives the new rate with the largest low-pass and high-pass
                // entries and the band that fit below half of it, found by FindClosestLowpass,
                // FindClosestHighpass and FindClosestBand.
                if (doRecalc)
                {
                    // Apply to all filters
                    if (IsCutoffFrequencyApplicable)
                    {
                        // The clamp only lowers a cutoff above the ceiling. Example: a low-pass
                        // cutoff of 6000 with a new sample frequency of 1000 has a ceiling of 400
                        // and becomes 400 through CutoffFrequency, which recalculates.
                        var maxPossible = MaximalPossibleCutoffFrequency();
                        if (CutoffFrequency > maxPossible)
                        {
                            CutoffFrequency = maxPossible;
                        }
                    }

                    // Adjust all filters to new sample frequency
                    filterInstrument.FilterSettings.AdjustFilterParametersToNewSampleFrequency(
                        signalSamplingFrequency,
                        FindClosestLowpass(signalSamplingFrequency),
                        FindClosestHighpass(signalSamplingFrequency),
                        FindClosestBand(signalSamplingFrequency));

                    OnChanged(nameof(SignalSampleFrequency));
                }
            }
        }

        /// <summary>
        /// true, if gui elements should be enabled
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsPassTypeApplicable
        {
            get
            {
                bool isPassTypeApplicable;
                // Only the notch family hides the pass-type selector; every other family value
                // shows it.
                switch (CurrentFilterFamilyType)
                {
                    case FamilyType.Notch:
                        isPassTypeApplicable = false;
                        break;
                    default:
                        isPassTypeApplicable = true;
                        break;
                }

                return isPassTypeApplicable;
            }
        }

        /// <summary>
        /// true, if gui elements should be enabled
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsOrderApplicable
        {
            get
            {
                bool isOrderApplicable;
                // Same rule as IsPassTypeApplicable: notch filters take no order.
                switch (CurrentFilterFamilyType)
                {
                    case FamilyType.Notch:
                        isOrderApplicable = false;
                        break;
                    default:
                        isOrderApplicable = true;
                        break;
                }

                return isOrderApplicable;
            }
        }

        /// <summary>
        /// true, if gui elements should be enabled
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsCutoffFrequencyApplicable
        {
            get
            {
                bool isCutoffFrequencyApplicable;
                // A cutoff is shown only for a non-notch family with a high-pass or low-pass type;
                // band-stop is served by the pass-band selector instead.
                switch (CurrentFilterFamilyType)
                {
                    case FamilyType.Notch:
                        isCutoffFrequencyApplicable = false;
                        break;
                    default:
                        switch (CurrentFilterPassType)
                        {
                            case FilterType.HighPass:
                            case FilterType.LowPass:
                                isCutoffFrequencyApplicable = true;
                                break;
                            default:
                                isCutoffFrequencyApplicable = false;
                                break;
                        }

                        break;
                }

                return isCutoffFrequencyApplicable;
            }
        }

        /// <summary>
        /// true, if gui elements should be enabled
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsPassBandApplicable
        {
            get
            {
                bool isPassBandApplicable;
                // True only for band-stop with a non-notch family, so the pass-band selector and
                // the cutoff selector are never shown together.
                switch (CurrentFilterPassType)
                {
                    case FilterType.BandStop:
                        isPassBandApplicable = CurrentFilterFamilyType != FamilyType.Notch;
                        break;
                    default:
                        isPassBandApplicable = false;
                        break;
                }

                return isPassBandApplicable;
            }
        }

        /// <summary>
        /// true, if gui element should be enabled
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsResonatorFrequencyApplicable => CurrentFilterFamilyType == FamilyType.Notch;

        /// <summary>
        /// true, if gui element should be enabled
        /// </summary>
        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool IsRippleApplicable
        {
            get
            {
                bool isRippleApplicable;
                // Ripple applies only to the two Chebyshev families; AvailableFilterFamilyTypes
                // offers type I, but a stored type II also shows the ripple selector.
                switch (CurrentFilterFamilyType)
                {
                    case FamilyType.ChebyshevI:
                    case FamilyType.ChebyshevII:
                        isRippleApplicable = true;
                        break;
                    default:
                        isRippleApplicable = false;
                        break;
                }

                return isRippleApplicable;
            }
        }

        //========== doubled properties from filter driver

        protected readonly FilterInstrumentBase filterInstrument;
        /// <summary>
        /// Index passed to GetFilterParameter by every filter property; starts at 0.
        /// </summary>
        private int selectedArray;
        private string userDefinedInstrumentName;
        /// <summary>
        /// Backing field of SignalSampleFrequency, set to 50000 by the constructor; writing it
        /// directly bypasses the adjustment done in the property setter.
        /// </summary>
        private decimal signalSamplingFrequency;

        /// <inheritdoc />
        protected FilterInstrumentViewModelBase() : 
            this(null)
        {
        }

        /// <inheritdoc />
        protected FilterInstrumentViewModelBase(FilterInstrumentBase filterInstrument) 
            : base()
        {
            this.filterInstrument = filterInstrument;
            // Assigned to the field rather than the property, so construction neither touches the
            // instrument's filters nor raises notifications.
            signalSamplingFrequency = (decimal) 50000.0;
        }

        /// <summary>
        /// apply selected filter to all arrays
        /// </summary>
        public void ApplyFilterParametersToAllArrays()
        {
            // Delegates entirely to the instrument; this view model raises no change notification
            // for it.
            filterInstrument.ApplySelectedFilterToAllArrays();
        }

        /// <summary>
        /// update all gui controls
        /// </summary>
        virtual public void RefreshGui()
        {
            // Announces every bound filter property, including MultiArrayLayout, whose value
            // depends on the instrument's FilterSettings count; being virtual, derived classes can
            // add their own properties.
            OnChanged(nameof(MultiArrayLayout));
            OnChanged(nameof(SelectedArray));
            OnChanged(nameof(IsPassTypeApplicable));
            OnChanged(nameof(IsPassBandApplicable));
            OnChanged(nameof(IsResonatorFrequencyApplicable));
            OnChanged(nameof(IsRippleApplicable));
            OnChanged(nameof(IsCutoffFrequencyApplicable));
            OnChanged(nameof(IsOrderApplicable));
            OnChanged(nameof(SelectedFilterFamilyType));
            OnChanged(nameof(SelectedFilterPassType));
            OnChanged(nameof(SelectedPassBand));
            OnChanged(nameof(Order));
            OnChanged(nameof(CutoffFrequency));
            OnChanged(nameof(ResonanceFrequency));
            OnChanged(nameof(RippleDb));
        }

        /// <summary>
        /// React on changed theme
        /// </summary>
        /// <param name="oldTheme">Old theme</param>
        /// <param name="newTheme">New theme</param>
        public abstract void ThemeChanged(Theme oldTheme, Theme newTheme);
    }
}
