/*
 * Backs the view of a cross-channel instrument by keeping one view model per offered operation and
 * tracking which one is selected. It mirrors that choice onto the instrument by building a fresh
 * operation from the selected view model's settings. Only the selected view model has its
 * layout-change and sync events wired, so each switch unsubscribes the old one before subscribing
 * the new one. Output layout changes flow from the selected view model to the derived class's
 * display handler and then to the instrument. Channel information and resets go to all view models
 * at once.
 */
using Branelor.MeaConfigurations;
using CaldaNor;
using WelraTra.Helper;
using WelraTra.Plots.Series;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Streams;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using WpfTools.MVVM;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   public abstract class CrossChannelInstrumentViewModelBase : ViewModelBase
   {
      /// <summary>
      /// Re-created on each index change; it fires once to drive UpdateInput so the output layout
      /// is refreshed after the switch.
      /// </summary>
      private Timer UpdateInputLayoutTimer;

      protected readonly CrossChannelInstrumentBase CrossChannelInstrument;

      public int SelectedArray { get; set; }

      private string userDefinedInstrumentName = null;
      public string UserDefinedInstrumentName
      {
         // A null custom name, the initial state, shows the fixed default. Setting the name raises
         // notices for both properties because the shortened one is derived from it on each read.
         get { return userDefinedInstrumentName ?? "Cross-Channel Instr."; }
         set
         {
            userDefinedInstrumentName = value;
            OnChanged(nameof(UserDefinedInstrumentName));
            OnChanged(nameof(ShortenedUserDefinedInstrumentName));
         }
      }

      /// <summary> Parameter binding property that returns a shortend name, which fits into an instrument name block. The stored custom name remains unchanged. </summary>
      public string ShortenedUserDefinedInstrumentName
      {
         get { return StringTools.Truncate(UserDefinedInstrumentName, 16); }
      }

      private decimal signalSamplingFrequency;
      public decimal SignalSampleFrequency
      {
         get { return signalSamplingFrequency; }
         set
         {
            if (signalSamplingFrequency != value)
            {
               signalSamplingFrequency = value;
               OnChanged(nameof(SignalSampleFrequency));
            }
         }
      }

      public ObservableCollection<ICrossChannelOperationViewModel> CrossChannelOperationVMs { get; set; }
      private int selectedCrossChannelOperationIndex;
      public ICrossChannelOperationViewModel CurrentCrossChannelOperationViewModel
      {
         get { return CrossChannelOperationVMs[selectedCrossChannelOperationIndex]; }
      }
      public int SelectedCrossChannelOperationIndex
      {
         get { return selectedCrossChannelOperationIndex; }
         set
         {
            // Indices at or past the end and the current index are ignored, so reselecting the
            // same entry neither rebuilds the operation nor starts a timer.
            if (value >= CrossChannelOperationVMs.Count || selectedCrossChannelOperationIndex == value)
            {
               return;
            }
            // The old view model is unsubscribed only when the stored index addresses an existing
            // entry.
            if (selectedCrossChannelOperationIndex > -1 && selectedCrossChannelOperationIndex < CrossChannelOperationVMs.Count)
            {
               CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged -= AdaptDisplayToGlobalMapState;
               CurrentCrossChannelOperationViewModel.EvtSyncVm -= CurrentCrossChannelOperationViewModel_EvtSyncVm;
            }
            selectedCrossChannelOperationIndex = value;
            // The instrument gets a new operation object built by the factory from the newly
            // selected view model's settings.
            CrossChannelInstrument.CurrentCrossChannelOperation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(CrossChannelOperationVMs[selectedCrossChannelOperationIndex].Settings);

            // A due time of 1 ms with Timeout.Infinite as the period makes a single-shot timer.
            // UpdateInput then runs once on a thread-pool thread shortly after the switch, not
            // inside this setter.
            UpdateInputLayoutTimer = new Timer(new TimerCallback(UpdateInput), null, 1, Timeout.Infinite);

            CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged += AdaptDisplayToGlobalMapState;
            CurrentCrossChannelOperationViewModel.EvtSyncVm += CurrentCrossChannelOperationViewModel_EvtSyncVm;

            OnChanged(nameof(SelectedCrossChannelOperationIndex));
            OnChanged(nameof(CurrentCrossChannelOperationViewModel));
         }
      }

      private void CurrentCrossChannelOperationViewModel_EvtSyncVm(object sender, EventArgs e)
      {
         CrossChannelInstrument.SyncVm();
      }

      public CrossChannelInstrumentViewModelBase() : this(null)
      {
      }
      public CrossChannelInstrumentViewModelBase(CrossChannelInstrumentBase crossChannelInstrument)
      {
         CrossChannelInstrument = crossChannelInstrument;
         CrossChannelOperationVMs = new ObservableCollection<ICrossChannelOperationViewModel>
         {
            new SimpleReferenceViewModel(),
            new ComplexReferenceViewModel(),
            new PairwiseChannelViewModel()
         };
         // Starts on the first entry and wires its events as the setter does, so the first later
         // switch has matching handlers to remove.
         selectedCrossChannelOperationIndex = 0;
         CrossChannelOperationVMs[0].OutputChannelLayoutChanged += AdaptDisplayToGlobalMapState;
         CrossChannelOperationVMs[0].EvtSyncVm += CurrentCrossChannelOperationViewModel_EvtSyncVm;
      }

      private void AdaptDisplayToGlobalMapState(object sender, OutputChannelLayoutChangeEventArgs e)
      {
         OnOutputChannelChanged(e.Layout);
      }

      private void OnOutputChannelChanged(IChannelLayoutDescription layout)
      {
         OutputChannelLayoutChangeTo(layout);
         CrossChannelInstrument.ChangeOutputLayoutSettings();
      }

      /// <summary>
      /// Selects the first view model whose settings Type matches, hands it the given settings and
      /// builds the instrument's operation from them; without a match nothing changes. Unlike the
      /// index setter, this also runs for the already selected entry and starts no layout timer.
      /// </summary>
      public void SelectCrossChannelOperation(CrossChannelOperationSettings crossChannelOperationSettings)
      {
         for (int i = 0; i < CrossChannelOperationVMs.Count; i++)
         {
            if (CrossChannelOperationVMs[i].Settings.Type == crossChannelOperationSettings.Type)
            {
               CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged -= AdaptDisplayToGlobalMapState;
               CurrentCrossChannelOperationViewModel.EvtSyncVm -= CurrentCrossChannelOperationViewModel_EvtSyncVm;
               selectedCrossChannelOperationIndex = i;
               CrossChannelInstrument.CurrentCrossChannelOperation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(
                  crossChannelOperationSettings);
               CurrentCrossChannelOperationViewModel.Settings = crossChannelOperationSettings;
               CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged += AdaptDisplayToGlobalMapState;
               CurrentCrossChannelOperationViewModel.EvtSyncVm += CurrentCrossChannelOperationViewModel_EvtSyncVm;
               OnChanged(nameof(SelectedCrossChannelOperationIndex));
               OnChanged(nameof(CurrentCrossChannelOperationViewModel));
               return;
            }
         }
      }

      /// <summary>
      /// Every view model receives the array's channel information, not only the selected one, so a
      /// later switch finds it already set.
      /// </summary>
      public void SetChannelInfo(string arrayName, IChannelLayoutDescription channelLayoutDescription, ChannelStateMap channelStateMap)
      {
         foreach (var operationVM in CrossChannelOperationVMs)
         {
            operationVM.SetChannelInfo(arrayName, channelLayoutDescription, channelStateMap);
         }
      }

      public virtual void ResetLayout()
      {
         foreach (ICrossChannelOperationViewModel operationVM in CrossChannelOperationVMs)
         {
            operationVM.ResetChannelInfo();
         }
      }

      public abstract void ThemeChanged(Theme oldTheme, Theme newTheme);
      public abstract void InputChannelLayoutChangedTo(DisplayElectrodeArrayLayout displayLayout, string arrayName);
      public abstract void OutputChannelLayoutChangeTo(IChannelLayoutDescription outputLayout);

      private void UpdateInput(object o)
      {
         // Runs on the timer's thread, so the selected view model's layout description is handed
         // to OnOutputChannelChanged through UIAction.BeginInvoke instead of being applied here.
         UIAction.BeginInvoke(OnOutputChannelChanged, CurrentCrossChannelOperationViewModel.GetOutputChannelLayoutDescription());
      }
   }
}
