/*
 * Edits working copies of a set of trigger configurations, one at a time, for a dialog. The
 * constructor copies each passed configuration into its own list and builds 1-based numbers for
 * the selector; setCurrentConfiguration loads one entry into backing fields, and applyChanges
 * writes those fields back. Changing SelectedTriggerConfigurationIndex applies the old entry
 * before loading the new one, and HandleOkButtonClicked validates and then applies the current
 * entry. The post-trigger time lives in one millisecond field that the hour, minute, second and
 * sweep properties split and rebuild. A converter maps the trigger type enum to booleans by member
 * name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using CaldaNor;
using WpfTools.MVVM;

namespace CommonInstruments.CommonRecorder.TriggerConfigurationDialog
{
    /// <summary>
    ///     View model for trigger configuration dialog.
    /// </summary>
    public class DlgTriggerConfigurationViewModel : ViewModelBase
    {
        #region private

        /// <summary>
        /// Supplies stream display names and IDs; the stream selector indices address its
        /// AvailableTriggerStreams list. It is null after the parameterless constructor.
        /// </summary>
        private readonly TriggerStreamInfoList triggerStreamInfos;

        private EnTriggerType selectedTriggerType;

        private int selectedTriggerConfigurationIndex;

        private int preTrigger;

        private string name;

        /// <summary>
        /// Post-trigger time in milliseconds. Only applyChanges writes it to a configuration, so
        /// duration edits stay here until the selection changes or OK succeeds.
        /// </summary>
        private long duration;

        private int selectedTriggerStreamDisplayNameIndex;

        private int selectedTriggerStreamDisplayNameIndexStop;

        #endregion

        /// <summary>
        /// The dialog's own configuration objects. PreTrigger and Name write into the current entry
        /// at once; the other fields wait for applyChanges.
        /// </summary>
        public readonly List<TriggerConfiguration> triggerSetupTriggerConfigurations;

        public List<string> TriggerStreamDisplayNames => triggerStreamInfos.DisplayNames;

        public int SelectedTriggerStreamDisplayNameIndex
        {
            get => selectedTriggerStreamDisplayNameIndex;

            set
            {
                // Setting an index also picks that stream's ID, so the value must lie within
                // AvailableTriggerStreams.
                selectedTriggerStreamDisplayNameIndex = value;
                SelectedTriggerStreamID = triggerStreamInfos.AvailableTriggerStreams[value].TriggerStreamID;
                OnChanged("SelectedTriggerStreamDisplayNameIndex");
            }
        }

        public int SelectedTriggerStreamDisplayNameIndexStop
        {
            get => selectedTriggerStreamDisplayNameIndexStop;

            set
            {
                selectedTriggerStreamDisplayNameIndexStop = value;
                SelectedTriggerStreamIDStop = triggerStreamInfos.AvailableTriggerStreams[value].TriggerStreamID;
                OnChanged("SelectedTriggerStreamDisplayNameIndexStop");
            }
        }


        /// <summary>
        /// Holds i + 1 for each configuration i, so the numbers count from 1.
        /// </summary>
        public List<int> TriggerConfigurationIndices { get; set; }


        public int SelectedTriggerConfigurationIndex
        {
            get => selectedTriggerConfigurationIndex;

            set
            {
                // Saves the previous entry's edits before the index changes. With the steps
                // swapped, the old entry's field values would be written into the new entry.
                applyChanges(selectedTriggerConfigurationIndex);
                selectedTriggerConfigurationIndex = value;
                // Reloads every field from the new entry, and each dependent property is then
                // notified because all of them now show different values.
                setCurrentConfiguration(value);
                OnChanged("SelectedTriggerConfigurationIndex");
                OnChanged("SelectedTriggerType");
                OnChanged("Name");
                OnChanged("DurationSeconds");
                OnChanged("DurationMinutes");
                OnChanged("DurationHours");
                OnChanged("PreTrigger");
                OnChanged("SweepMilliseconds");
                OnChanged("SelectedTriggerStreamDisplayNameIndex");
                OnChanged("SelectedTriggerStreamDisplayNameIndexStop");
            }
        }

        private StreamID SelectedTriggerStreamID { get; set; }

        private StreamID SelectedTriggerStreamIDStop { get; set; }

        public int PreTrigger
        {
            get => preTrigger;

            set
            {
                preTrigger = value;
                triggerSetupTriggerConfigurations[selectedTriggerConfigurationIndex].PreTriggerTimeMilliSec = value;
                OnChanged("PreTrigger");
            }
        }

        public string Name
        {
            get => name;

            set
            {
                // Only the empty string is rejected here; null passes.
                if (value == string.Empty)
                {
                    throw new ArgumentException("Name must not be empty");
                }

                name = value;
                triggerSetupTriggerConfigurations[selectedTriggerConfigurationIndex].Name = value;
                OnChanged("Name");
            }
        }

        public EnTriggerType SelectedTriggerType
        {
            get => selectedTriggerType;

            set
            {
                selectedTriggerType = value;

                // Switching to sweep with an unset (-1), zero or second-scale duration resets it
                // to 10 ms. Switching to acquisition with -1 or under one second resets it to
                // 270000 ms, shown as 0 h 4 min 30 s. Other durations are kept.
                if (selectedTriggerType == EnTriggerType.EnfTriggerEvtActionAquisitionSweep &&
                    (duration == -1 || duration == 0 || duration >= 1000))
                {
                    duration = 10;
                    OnChanged("SweepMilliseconds");
                }
                else if (selectedTriggerType == EnTriggerType.EnfTriggerEvtActionAquisition &&
                    (duration == -1 || duration < 1000))
                {
                    duration = 270000;
                    OnChanged("DurationSeconds");
                    OnChanged("DurationMinutes");
                    OnChanged("DurationHours");
                }
                OnChanged("SelectedTriggerType");
            }
        }

        public int DurationHours
        {
            // Integer division on milliseconds: 3870000 ms gives 1 hour.
            get => (int)(duration / 1000 / 3600);
            // Rebuilds the total from the new hours plus the minutes and seconds still read from
            // the old duration. For example, 270000 ms with hours set to 1 gives 3600000 + 240000
            // + 30000 = 3870000. These setters raise no notifications.
            set => duration = (value * 3600 * 1000) + (DurationMinutes * 60 * 1000) + (DurationSeconds * 1000);
        }

        public int DurationMinutes
        {
            // Remainder after whole hours: 3870000 ms is 64 minutes, and 64 modulo 60 is 4.
            get => (int)((duration / 1000 / 60) % 60);
            set => duration = (value * 60 * 1000) + (DurationHours * 3600 * 1000) + (DurationSeconds * 1000);
        }

        public int DurationSeconds
        {
            // 3870000 ms is 3870 s, and 3870 modulo 60 is 30.
            get => (int)(duration / 1000) % 60;
            set => duration = (value * 1000) + (DurationHours * 3600 * 1000) + (DurationMinutes * 60 * 1000);

        }

        public int SweepMilliseconds
        {
            // Outside sweep mode the value is capped at 100, so a 270000 ms acquisition shows 100;
            // in sweep mode the raw milliseconds are shown.
            get => selectedTriggerType != EnTriggerType.EnfTriggerEvtActionAquisitionSweep
                    ? (int)Math.Min(100, duration)
                    : (int)duration;
            // Stores milliseconds directly, replacing any value built from hours, minutes and
            // seconds.
            set => duration = value;
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        public DlgTriggerConfigurationViewModel()
        {
            // Leaves no stream list and no configurations, while still offering the numbers 1 and
            // 2.
            triggerStreamInfos = null;
            TriggerConfigurationIndices = new List<int> { 1, 2 };
            selectedTriggerConfigurationIndex = 0;
            triggerSetupTriggerConfigurations = new List<TriggerConfiguration>();
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="availableTriggerStreams">Available streams to select from</param>
        /// <param name="triggerConfigurations">The trigger configurations to edit</param>
        public DlgTriggerConfigurationViewModel(
            TriggerStreamInfoList availableTriggerStreams,
            List<TriggerConfiguration> triggerConfigurations)
        {
            TriggerConfigurationIndices = new List<int>();
            triggerSetupTriggerConfigurations = new List<TriggerConfiguration>();

            for (int i = 0; i < triggerConfigurations.Count; i++)
            {
                // Each entry is a new TriggerConfiguration filled by Copy, so edits go to these
                // objects rather than to the passed ones.
                triggerSetupTriggerConfigurations.Add(new TriggerConfiguration());
                TriggerConfiguration triggerConfiguration = triggerSetupTriggerConfigurations[i];
                TriggerConfiguration triggerConfigurationExtern = triggerConfigurations[i];
                triggerConfiguration.Copy(triggerConfigurationExtern);

                TriggerConfigurationIndices.Add(i + 1);
            }

            triggerStreamInfos = availableTriggerStreams;
            selectedTriggerConfigurationIndex = 0;

            // With no configurations, the fields keep their defaults and no stream lookup happens.
            if (triggerSetupTriggerConfigurations.Count > 0)
            {
                int selectedTriggerStreamIndex = getIndexOfStream();
                // The index setters also assign the start and stop stream IDs;
                // setCurrentConfiguration then loads the remaining fields.
                SelectedTriggerStreamDisplayNameIndex = selectedTriggerStreamIndex;
                SelectedTriggerStreamDisplayNameIndexStop = getIndexOfStreamStop();
                setCurrentConfiguration(selectedTriggerConfigurationIndex);
            }
        }

        private int getIndexOfStream()
        {
            // Returns the position of the first stream whose ID equals the current entry's start
            // stream, or the stream count when none matches.
            int selectedTriggerStreamIndex = 0;
            foreach (TriggerStreamInfo streamInfo in triggerStreamInfos.AvailableTriggerStreams)
            {
                if (streamInfo.TriggerStreamID.Equals(triggerSetupTriggerConfigurations[
                    selectedTriggerConfigurationIndex].EventStreamIDStart))
                {
                    break;
                }
                selectedTriggerStreamIndex++;
            }
            return selectedTriggerStreamIndex;
        }

        private int getIndexOfStreamStop()
        {
            // A missing stop stream maps to index 0, and the index setter then assigns the first
            // available stream's ID as the stop stream.
            if (triggerSetupTriggerConfigurations[selectedTriggerConfigurationIndex].EventStreamIDStop == null)
            {
                return 0;
            }
            int selectedTriggerStreamIndex = 0;
            foreach (TriggerStreamInfo streamInfo in triggerStreamInfos.AvailableTriggerStreams)
            {
                if (streamInfo.TriggerStreamID.Equals(triggerSetupTriggerConfigurations[
                    selectedTriggerConfigurationIndex].EventStreamIDStop))
                {
                    break;
                }
                selectedTriggerStreamIndex++;
            }
            return selectedTriggerStreamIndex;
        }

        /// <summary>
        ///     Call this after a change of the trigger configuration to apply the values 
        ///     to view model.
        /// </summary>
        /// <param name="currentConfigurationIndex">The index of the currently selected trigger configuration</param>
        private void setCurrentConfiguration(int currentConfigurationIndex)
        {
            selectedTriggerType = triggerSetupTriggerConfigurations[currentConfigurationIndex].TriggerType;
            name = triggerSetupTriggerConfigurations[currentConfigurationIndex].Name;
            preTrigger = triggerSetupTriggerConfigurations[currentConfigurationIndex].PreTriggerTimeMilliSec;
            duration = triggerSetupTriggerConfigurations[currentConfigurationIndex].PostTriggerTimeMilliSec;
            // These two values are replaced right away by the index setters below, which take IDs
            // from the stream list at the found positions.
            SelectedTriggerStreamID = triggerSetupTriggerConfigurations[currentConfigurationIndex].EventStreamIDStart;
            SelectedTriggerStreamIDStop = triggerSetupTriggerConfigurations[currentConfigurationIndex].EventStreamIDStop;
            int selectedTriggerStreamIndex = getIndexOfStream();
            SelectedTriggerStreamDisplayNameIndex = selectedTriggerStreamIndex;
            SelectedTriggerStreamDisplayNameIndexStop = getIndexOfStreamStop();
        }

        /// <summary>
        ///     Call this on click of OK button.
        /// </summary>
        public ResultTuple HandleOkButtonClicked()
        {
            ResultTuple res = checkInput();
            if (res.IsOK())
            {
                // Applies only after every check passes. A failed check leaves type, duration and
                // stream IDs unwritten, but Name and PreTrigger are already in the entry.
                applyChanges(selectedTriggerConfigurationIndex);
            }

            return res;
        }

        /// <summary>
        ///     Method to check value range for input.
        /// </summary>
        private ResultTuple checkInput()
        {
            // Every check runs, and a later failure replaces an earlier one, so the returned
            // message comes from the last failed check.
            ResultTuple res = ResultTuple.CreateOkTuple();

            if (Name == string.Empty)
            {
                res = ResultTuple.CreateFailTuple("Name must not be empty");
            }

            // Testing each part for zero is the same as testing for a total under one second,
            // because the parts truncate: 999 ms shows 0, 0, 0 and fails.
            if (SelectedTriggerType == EnTriggerType.EnfTriggerEvtActionAquisition && DurationHours == 0 && DurationMinutes == 0 && DurationSeconds == 0)
            {
                res = ResultTuple.CreateFailTuple("Duration must not be 0");
            }

            if (SelectedTriggerType == EnTriggerType.EnfTriggerEvtActionAquisitionSweep)
            {
                // In sweep mode SweepMilliseconds returns the raw duration, so this tests for a
                // duration of 0.
                if (SweepMilliseconds == 0)
                {
                    res = ResultTuple.CreateFailTuple("Sweep duration must not be 0");
                }
            }
            return res;
        }

        /// <summary>
        ///     Making changes permanent
        /// </summary>
        /// <param name="selectedConfigIndex"></param>
        private void applyChanges(int selectedConfigIndex)
        {
            // Writes all six edited fields to the entry at the given index; the duration goes into
            // PostTriggerTimeMilliSec.
            triggerSetupTriggerConfigurations[selectedConfigIndex].TriggerType = SelectedTriggerType;
            triggerSetupTriggerConfigurations[selectedConfigIndex].Name = Name;
            triggerSetupTriggerConfigurations[selectedConfigIndex].PreTriggerTimeMilliSec = PreTrigger;
            triggerSetupTriggerConfigurations[selectedConfigIndex].PostTriggerTimeMilliSec = duration;
            triggerSetupTriggerConfigurations[selectedConfigIndex].EventStreamIDStart = SelectedTriggerStreamID;
            triggerSetupTriggerConfigurations[selectedConfigIndex].EventStreamIDStop = SelectedTriggerStreamIDStop;
        }
    }


    /// <summary>
    ///     This class provides a value converter for trigger type enum to boolean.
    /// </summary>
    [ValueConversion(typeof(EnTriggerType), typeof(bool))]
    public class TriggerTypeToBooleanConverter : IValueConverter
    {
        /// <summary>
        ///     Converts a value of trigger type to boolean
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Compares the enum member's name with the converter parameter, so only a control
            // whose parameter names the current member is checked.
            return value.ToString().Equals(parameter);
        }

        /// <summary>
        ///     Converts a boolean value to value of trigger type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only a true value yields a trigger type. The parameter is parsed as a member name,
            // and an unknown name gives EnfTriggerEvtActionNone; false gives null.
            if (((bool)value))
            {
                if (Enum.TryParse((string)parameter, out EnTriggerType scrolling))
                {
                    return scrolling;
                }
                else
                {
                    return EnTriggerType.EnfTriggerEvtActionNone;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
