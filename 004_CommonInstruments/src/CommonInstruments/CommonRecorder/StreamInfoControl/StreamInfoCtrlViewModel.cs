/*
 * Holds the per-stream recording settings shown in a stream list and relays their changes. A
 * caller fills the list through AddStreamInfo, which also stores the latest trigger streams and
 * trigger configuration list, and empties it with Clear. Each item added to the list is subscribed
 * to, so any property change on an item is raised again as EvtTriggerConfigChanged; removal ends
 * that subscription. ExecuteDialog lets the user edit the shared trigger configurations, copies
 * accepted values back into the same objects, applies them to every item and asks the recorder to
 * refresh its trigger interval handlers.
 */
using NorneMex.Core.Instruments.Accessories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using WpfTools.MVVM;
using NorneMex.Core.Instruments.TriggerHandling;
using CommonInstruments.CommonRecorder.TriggerConfigurationDialog;

namespace CommonInstruments.CommonRecorder.StreamInfoControl
{
    public class StreamInfoCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the constructor that takes a recorder; ExecuteDialog calls it after the
        /// dialog is accepted.
        /// </summary>
        readonly RecorderBase recorder;
        public ObservableCollection<RecorderStreamInfo> StreamInfoCollection { get; private set; }
        /// <summary>
        /// Both trigger fields hold the references from the most recent AddStreamInfo call, so each
        /// call replaces the previous ones and the dialog works with whatever the last added stream
        /// supplied.
        /// </summary>
        TriggerStreamInfoList availableTriggerStreams;
        List<TriggerConfiguration> availableTriggerConfigurations;

        /// <summary>
        /// Backing value that AddStreamInfo also copies onto each new item, so items added later
        /// match the current visibility.
        /// </summary>
        bool isTriggerConfigVisible;


        //#############################################
        #region property E - P:C.S.S.T.S.C.S.V.IsTriggerConfigVisible


        public bool IsTriggerConfigVisible
        {
            set
            {
                // The setter pushes the value to every existing item before storing it; items
                // added afterwards receive it in AddStreamInfo.
                foreach (RecorderStreamInfo rsi in StreamInfoCollection)
                    rsi.IsTriggerConfigVisible = value;

                this.isTriggerConfigVisible = value;
                this.OnChanged("IsTriggerConfigVisible");
            }
            get { return this.isTriggerConfigVisible; }
        }


        #endregion property E - P:C.S.S.T.S.C.S.V.IsTriggerConfigVisible



        //#############################################
        #region event E - D:C.S.S.T.S.C.S.V.EvtTriggerConfigChanged

        public event Action<RecorderStreamInfo> EvtTriggerConfigChanged;
        void OnEvtTriggerConfigChanged(RecorderStreamInfo e)
        {
            // The null check makes raising the event with no subscribers a no-op.
            if (EvtTriggerConfigChanged != null)
                EvtTriggerConfigChanged(e);
        }

        #endregion event E - D:C.S.S.T.S.C.S.V.EvtTriggerConfigChanged


        //#############################################
        #region constructor E - M:C.S.S.T.S.C.S.V.#ctor

        public StreamInfoCtrlViewModel()
        {
            init();
        }

        #endregion constructor E - M:C.S.S.T.S.C.S.V.#ctor

        //#############################################
        #region constructor E - M:C.S.S.T.S.C.S.V.#ctor(CommonInstruments.CommonRecorder.RecorderBase)

        public StreamInfoCtrlViewModel(RecorderBase recorder)
        {
            this.recorder = recorder;
            init();
        }


        #endregion constructor E - M:C.S.S.T.S.C.S.V.#ctor(CommonInstruments.CommonRecorder.RecorderBase)

        //#############################################
        #region method E - M:C.S.S.T.S.C.S.V.init

        void init()
        {
            // CollectionChanged is hooked before any item can be added, so every item added
            // afterwards gets the PropertyChanged subscription.
            StreamInfoCollection = new ObservableCollection<RecorderStreamInfo>();

            StreamInfoCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(collection_CollectionChanged);
            availableTriggerConfigurations = null;
        }

        #endregion method E - M:C.S.S.T.S.C.S.V.init

        //#############################################
        #region method E - M:C.S.S.T.S.C.S.V.collection_CollectionChanged(System.Object,System.Collections.Specialized.NotifyCollectionChangedEventArgs)

        void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change subscriptions; Replace, Move and Reset are ignored, which
            // is why Clear removes items one at a time.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Subscribe to new items (HINWEIS: Kann im Fall des Hinzufuegens von Bereichsobjekten verwendet werden).
                    foreach (RecorderStreamInfo newItem in e.NewItems)
                        newItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(singleStreamSettings_PropertyChanged);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Abonnieren der alten Elemente durch das Ereignishandling aufheben.
                    foreach (RecorderStreamInfo oldItem in e.OldItems)
                        oldItem.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(singleStreamSettings_PropertyChanged);
                    break;
            }
        }



        #endregion method E - M:C.S.S.T.S.C.S.V.collection_CollectionChanged(System.Object,System.Collections.Specialized.NotifyCollectionChangedEventArgs)

        //#############################################
        #region method E - M:C.S.S.T.S.C.S.V.singleStreamSettings_PropertyChanged(System.Object,System.ComponentModel.PropertyChangedEventArgs)

        void singleStreamSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on an item, not only a trigger setting, raises the event with
            // that item; the cast holds because this handler is attached only to
            // RecorderStreamInfo objects in the Add branch.
            RecorderStreamInfo rsi = (RecorderStreamInfo)sender;
            OnEvtTriggerConfigChanged(rsi);
        }

        #endregion method E - M:C.S.S.T.S.C.S.V.singleStreamSettings_PropertyChanged(System.Object,System.ComponentModel.PropertyChangedEventArgs)




        //#############################################
        #region method E - M:C.S.S.T.S.C.S.V.AddStreamInfo(NorneMex.Core.Instruments.Accessories.InstrumentIdentifier,NorneMex.Core.Instruments.TriggerHandling.TriggerStreamConfiguration,System.Collections.Generic.List{NorneMex.Core.Instruments.TriggerHandling.TriggerConfiguration})

        public void AddStreamInfo(InstrumentIdentifier instrument, TriggerStreamConfiguration tsc, List<TriggerConfiguration> triggerConfigurations, TriggerStreamInfoList triggerStreams)
        {
            RecorderStreamInfo rsi = new RecorderStreamInfo
            {
                BranelorInstrumentID = instrument,
                DataStreamID = tsc.StreamID,
                IsContinuous = tsc.IsContinuous,
                IsTriggered = tsc.IsTriggered,
                TriggerIndex = tsc.TriggerConfigurationIndex
            };

            // The item is fully set up before Add, so property changes made during set-up happen
            // before the subscription and raise no event.
            rsi.SetTriggerConfigurations(triggerConfigurations);
            rsi.IsTriggerConfigVisible = isTriggerConfigVisible;
            StreamInfoCollection.Add(rsi);
            availableTriggerStreams = triggerStreams;
            availableTriggerConfigurations = triggerConfigurations;
        }


        #endregion method E - M:C.S.S.T.S.C.S.V.AddStreamInfo(NorneMex.Core.Instruments.Accessories.InstrumentIdentifier,NorneMex.Core.Instruments.TriggerHandling.TriggerStreamConfiguration,System.Collections.Generic.List{NorneMex.Core.Instruments.TriggerHandling.TriggerConfiguration})


        //#############################################
        #region method E - M:C.S.S.T.S.C.S.V.Clear

        /// <summary>
        /// Clears the state of controls.
        /// </summary>
        public void Clear()
        {
            // Removing items one by one raises a Remove event with OldItems for each, letting the
            // handler unsubscribe; ObservableCollection.Clear raises Reset without OldItems, which
            // would leave handlers attached. Example: three items give three Remove events.
            while (StreamInfoCollection.Count > 0)
                StreamInfoCollection.RemoveAt(0);
        }

        #endregion method E - M:C.S.S.T.S.C.S.V.Clear

        //#############################################
        #region method E - M:C.S.S.T.S.C.S.V.ExecuteDialog

        /// <summary>
        /// Executes the dialog.
        /// </summary>
        public void ExecuteDialog()
        {
            // The dialog opens only when AddStreamInfo has supplied at least one trigger stream;
            // otherwise only a message box is shown.
            if (availableTriggerStreams != null && availableTriggerStreams.AvailableTriggerStreams.Count > 0)
            {
                DlgTriggerConfiguration dlgTriggerConfig = new DlgTriggerConfiguration();
                DlgTriggerConfigurationViewModel ctrlViewModel = new DlgTriggerConfigurationViewModel(availableTriggerStreams, availableTriggerConfigurations);
                dlgTriggerConfig.DataContext = ctrlViewModel;

                // ShowDialog blocks until the dialog closes; only true counts as accepted, and
                // false or null leaves every configuration unchanged.
                bool? res = dlgTriggerConfig.ShowDialog();
                if (res == true)
                {
                    // Values are copied into the existing objects index by index rather than
                    // replacing the list, so every holder of these objects sees them; the dialog's
                    // list must have at least as many entries in the same order.
                    for (int i = 0; i < availableTriggerConfigurations.Count; ++i)
                        availableTriggerConfigurations[i].Copy(ctrlViewModel.triggerSetupTriggerConfigurations[i]);

                    // The updated list is applied again to each item so every stream reflects the
                    // edited configurations.
                    foreach (RecorderStreamInfo rsi in StreamInfoCollection)
                        rsi.SetTriggerConfigurations(availableTriggerConfigurations);

                    // Runs last, after the configurations and items are updated, so the recorder
                    // rebuilds its handlers from the new values.
                    recorder.SetTriggerIntervalHandlers();
                }
            }
            else
                MessageBox.Show("No digital event stream for trigger found");
        }


        #endregion method E - M:C.S.S.T.S.C.S.V.ExecuteDialog
    }
}
