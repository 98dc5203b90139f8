/*
 * Wraps one recorded data stream for display, pairing a stream and instrument with a chosen
 * trigger configuration and a continuous-or-triggered recording mode. The owner sets the
 * instrument identifier, the stream ID and TriggerIndex, then calls SetTriggerConfigurations,
 * which fills the observable list and selects one entry. Selecting a configuration subscribes to
 * its change event, so IsValid is announced again whenever that configuration changes.
 * IsContinuous and IsTriggered share two backing flags that their setters always keep opposite.
 */
using System.Windows;
using CommonInstruments.CommonRecorder.TriggerConfigurationDialog;
using CaldaNor;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using WpfTools.MVVM;

namespace CommonInstruments.CommonRecorder.StreamInfoControl
{
    /// <summary>
    ///     This class is the ViewModel stream info items.
    /// </summary>
    public class RecorderStreamInfo : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The getter is private, so only InstrumentName and DataStreamName read this; it must be
        /// set before either is read.
        /// </summary>
        public InstrumentIdentifier BranelorInstrumentID { private get; set; }

        public ObservableCollection<TriggerConfiguration> AvailableTriggerConfigurations { get; set; }

        public int SelectedTriggerConfigIndex { get; set; }

        private bool isTriggered;

        private bool isContinuous;

        public TriggerConfiguration SelectedTriggerConfig
        {
            get => selectedTriggerConfig;

            set
            {
                // Assigning null stores it but raises no notification. Each non-null assignment
                // adds another subscription to that configuration's change event.
                selectedTriggerConfig = value;

                if (selectedTriggerConfig != null)
                {
                    selectedTriggerConfig.EvtConfigurationChanged += selectedTriggerConfigEvtConfigurationChanged;
                    OnChanged("IsValid");
                    OnChanged("SelectedTriggerConfig");
                    OnChanged("TriggerConfigInfo");
                }
            }
        }

        private void selectedTriggerConfigEvtConfigurationChanged(EventArgs eventArgs)
        {
            OnChanged("IsValid");
        }

        public string InstrumentName => BranelorInstrumentID.DisplayName;

        public StreamID DataStreamID { get; set; }

        /// <summary>
        /// True for every stream type except LevelStream.
        /// </summary>
        public bool IsAlwaysContinuousStream => DataStreamID.StreamType != EnStreamType.LevelStream;

        public bool IsTriggerConfigVisible { get; set; }

        /// <summary>
        /// Combines the stream name with the instrument instance in parentheses.
        /// </summary>
        public string DataStreamName => $"{DataStreamID.Name} ({BranelorInstrumentID.Instance})";

        public bool IsContinuous
        {
            get => isContinuous;

            set
            {
                // Setting either mode flag clears the other, and both notifications are raised so
                // both bound controls refresh.
                this.isContinuous = value;
                this.isTriggered = !value;
                OnChanged("IsContinuous");
                OnChanged("IsTriggered");
            }
        }

        public bool IsTriggered
        {
            get => isTriggered;

            set
            {
                this.isTriggered = value;
                this.isContinuous = !value;
                OnChanged("IsTriggered");
                OnChanged("IsContinuous");
            }
        }

        public bool IsValid
        {
            get
            {
                // True only when a configuration is selected and its trigger mode is Triggered.
                return selectedTriggerConfig != null && (selectedTriggerConfig.GetTriggerMode() == EnTriggerMode.Triggered);
            }
        }

        public int TriggerIndex { get; set; }

        /// <summary>
        /// Reads through SelectedTriggerConfig, so it needs a configuration to be selected.
        /// </summary>
        public string TriggerConfigInfo => SelectedTriggerConfig.GetDisplayString();

        private TriggerConfiguration selectedTriggerConfig;

        #endregion

        /// <summary>
        ///     Constructor.
        /// </summary>
        public RecorderStreamInfo()
        {
            AvailableTriggerConfigurations = new ObservableCollection<TriggerConfiguration>();
        }

        /// <summary>
        ///     Setting the available trigger configurations.
        /// </summary>
        /// <param name="triggerConfigurations">The available trigger configurations</param>
        public void SetTriggerConfigurations(List<TriggerConfiguration> triggerConfigurations)
        {
            // Clearing first means repeated calls replace the list rather than append to it.
            AvailableTriggerConfigurations.Clear();

            foreach (TriggerConfiguration triggerConfiguration in triggerConfigurations)
            {
                AvailableTriggerConfigurations.Add(triggerConfiguration);
            }

            // A negative TriggerIndex falls back to the first entry; otherwise TriggerIndex must
            // be below the count, and an empty list makes either branch throw. With three
            // configurations and TriggerIndex 2, the third is selected.
            if (TriggerIndex >= 0)
            {
                SelectedTriggerConfig = AvailableTriggerConfigurations[TriggerIndex];
            }
            else
            {
                SelectedTriggerConfig = AvailableTriggerConfigurations[0];
            }
        }
    }
}
