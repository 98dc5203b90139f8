using WelraTra.Plots.Series;
using CyriVan;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media;
using CyriVan.ChannelSelectControl;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// ViewModel for Pairwise Operation
    /// The user can create pairs of channels and
    /// specify the manner that the values of the channels
    /// in each pair to be used to compute a new value
    /// </summary>
    public class PairwiseChannelViewModel : ChannelSelectControlViewModelBase, ICrossChannelOperationViewModel
    {
        private string arrayName;

        /// <summary>
        /// Event on Output Layout Change
        /// </summary>
        public event EventHandler<OutputChannelLayoutChangeEventArgs> OutputChannelLayoutChanged;

        /// <summary>
        /// Contains all electrode pairs of the object data
        /// </summary>
        public ObservableCollection<SinglePairwiseChannelOperation> ElectrodePairs { get; set; }

        /// <summary>
        /// Get or Set ViewModel for the operation template
        /// (linear operation used to compute the new channel)
        /// </summary>
        public OperationTemplateViewModel OperationTemplateVM { get; set; }

        /// <summary>
        /// Name of the electrode array
        /// </summary>
        public string ArrayName
        {
            get
            {
                return this.arrayName;
            }

            set
            {
                if (this.arrayName != value)
                {
                    this.arrayName = value;
                    this.OnChanged("ArrayName");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PairwiseChannelViewModel"/> class.
        /// </summary>
        public PairwiseChannelViewModel()
        {
            // The settings object is created here and nowhere else in this class, so
            // ContainsOperation and the layout calls below can rely on it being set.
            this.settings = new PairwiseChannelSettings();

            this.OperationTemplateVM = new OperationTemplateViewModel();
            this.ElectrodePairs = new ObservableCollection<SinglePairwiseChannelOperation>();

        }

        /// <summary>
        /// Called to add a channel operation to the list
        /// </summary>
        /// <param name="op">A single channel operation</param>
        public void AddChannelOperationObject(SinglePairwiseChannelOperation op)
        {
            // Removing an existing match before adding again leaves no duplicate and moves the
            // operation to the end. It also keeps ElectrodePairs and the settings list in the same
            // order.
            if( this.settings.ContainsOperation(op) )
            {
                this.ElectrodePairs.Remove(op);
                this.settings.RemoveOperation(op);
            }

            this.ElectrodePairs.Add(op);
            this.settings.PairwiseChannelOperations.Add(op);
        }

        /// <summary>
        /// Called to add a channel pair along with translated operation
        /// </summary>
        /// <param name="channel1">Channel 1 (the left hand side operand)</param>
        /// <param name="channel2">Channel 2 (the right hand side operand)</param>
        public void AddChannelPair(ChannelElectrode channel1, ChannelElectrode channel2)
        {
            // The pair takes whatever expression the operation template holds at the moment the
            // pair is added.
            Expression<Func<double, double, double>> op = OperationTemplateVM.GetOperationAsExpression();

            var newOp = new SinglePairwiseChannelOperation(
                new ChannelIdentifier(channel1.ID, channel1.Label),
                new ChannelIdentifier(channel2.ID, channel2.Label),
                op
                );

            // newOp is a newly built object, so the view list is searched by ID rather than
            // removed by instance. The settings list is cleared through RemoveOperation.
            if (this.settings.ContainsOperation(newOp))
            {
                int index = -1;
                for (int i = 0; i < this.ElectrodePairs.Count; i++)
                {
                    if (this.ElectrodePairs[i].ID == newOp.ID)
                    {
                        index = i;
                        break;
                    }
                }

                if (index > -1)
                    this.ElectrodePairs.RemoveAt(index);

                this.settings.RemoveOperation(newOp);
            }

            this.ElectrodePairs.Add(newOp);
            this.settings.PairwiseChannelOperations.Add(newOp);

            // Here the sync event fires before the layout event; RemoveChannelOperation raises
            // them in the opposite order.
            OnEvtSyncVm();

            this.OnOutputChannelLayoutChanged(new OutputChannelLayoutChangeEventArgs(
                    GetChannelLayout(this.settings.PairwiseChannelOperations)));
        }

        /// <summary>
        /// Called to remove a single operation object from the list
        /// </summary>
        /// <param name="op">A single channel operation</param>
        public void RemoveChannelOperation(SinglePairwiseChannelOperation op)
        {
            this.settings.RemoveOperation(op);
            this.ElectrodePairs.Remove(op);

            this.OnOutputChannelLayoutChanged(new OutputChannelLayoutChangeEventArgs(
                GetChannelLayout(this.settings.PairwiseChannelOperations)));
            OnEvtSyncVm();
        }

        /// <summary>
        /// Remove all the operations
        /// </summary>
        public void ClearAllOperations()
        {
            // No event is raised here. Callers that need the view refreshed raise
            // OutputChannelLayoutChanged themselves.
            this.settings.PairwiseChannelOperations.Clear();
            this.ElectrodePairs.Clear();
        }

        /// <summary>
        /// Raises the <see cref="OutputChannelLayoutChanged"/> event
        /// A channel layout change, forces the view to be sync
        /// </summary>
        /// <param name="eventArgs">Event Arguments</param>
        protected virtual void OnOutputChannelLayoutChanged(OutputChannelLayoutChangeEventArgs eventArgs)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler<OutputChannelLayoutChangeEventArgs> channelsChangedHandler = 
                this.OutputChannelLayoutChanged;
            if (channelsChangedHandler != null)
            {
                channelsChangedHandler(this, eventArgs);
            }
        }

        /// <summary>
        /// Builds one grid position per operation, keyed by operation ID. An empty list returns
        /// null, and listeners receive that null as the layout. For example, 5 operations take
        /// positions Item3(0) to Item3(4), and Item1 and Item2 are passed to the layout unchanged.
        /// </summary>
        private static ChannelLayout GetChannelLayout(IList<SinglePairwiseChannelOperation> ops)
        {
            // one needs at least one channel in its output layout
            int numOps = ops.Count;
            if (numOps < 1)
                return null;

            var mappings = ChannelLayout.OptimalRectangularGridMapping(ops.Count);
            var dict = new Dictionary<int, List<Tuple<int, int>>>();
            Dictionary<int, string> channelLabels = new Dictionary<int, string>();

            // create dictionary out of list of operations
            int i = 0;
            foreach (SinglePairwiseChannelOperation op in ops)
            {
                int opID = op.ID;

                // Operations that share an ID share one entry, with one position per occurrence.
                // The label of the last such operation wins.
                if (!dict.ContainsKey(opID))
                    dict[opID] = new List<Tuple<int, int>>();

                dict[opID].Add(mappings.Item3(i));
                channelLabels[opID] = op.Label;
                i++;
            }

            return new ChannelLayout(mappings.Item1, mappings.Item2, dict, channelLabels);
        }

        /// <summary>
        /// An event that allow a way to synch other ViewModels
        /// </summary>
        protected virtual void OnEvtSyncVm()
        {
            // The event carries null arguments, so handlers must not read them.
            EvtSyncVm?.Invoke(this, null);
        }
        
        #region ICrossChannelOperationViewModel
        /// <summary>
        /// An Event to request a synchronization of a settings' values with the
        /// referenced ViewModels
        /// </summary>
        public event EventHandler EvtSyncVm;

        /// <summary>
        /// name of operation (type of cross channel operation)
        /// </summary>
        public string OperationName
        {
            get
            {
                return "Pairwise Channel Operation";
            }
        }

        private System.Windows.Media.Brush operationIcon;

        /// <summary>
        /// icon of operation (related to the type of cross channel operation)
        /// </summary>
        public System.Windows.Media.Brush OperationIcon
        {
            get
            {
                // The brush is loaded on first access and cached. If the lookup returns null, it
                // is tried again on the next get.
                if (operationIcon == null)
                    operationIcon = InternalResourceManager.GetResource<DrawingBrush>("PairwiseChannelBrush");

                return operationIcon;
            }
        }

        private PairwiseChannelSettings settings;

        /// <summary>
        /// Settings specific to cross-channel operation
        /// </summary>
        public CrossChannelOperationSettings Settings
        {
            get
            {
                // Each get builds a new settings object from ElectrodePairs, not from the private
                // field. Changes made to the returned object do not flow back.
                return new PairwiseChannelSettings(this.ElectrodePairs);
            }

            set
            {
                // value must not be null. Settings of another operation type are ignored without
                // any error.
                if (value.Type != CrossChannelOperationTypeEnum.PairwiseChannel)
                    return;

                if ((value as PairwiseChannelSettings)?.PairwiseChannelOperations != null)
                {
                    var pairwiseChannelOperations = (value as PairwiseChannelSettings).PairwiseChannelOperations;

                    // Replaces every pair with the incoming list. Duplicates in that list collapse
                    // to one entry at the position of the last occurrence. No layout event is
                    // raised here.
                    this.ClearAllOperations();
                    foreach (var op in pairwiseChannelOperations)
                    {
                        this.AddChannelOperationObject(op);
                    }
                }
            }
        }

        /// <summary>
        /// Setter for an  input data
        /// </summary>
        /// <param name="name">Array name</param>
        /// <param name="channelLayoutDescription">channel layout description</param>
        /// <param name="channelStateMap">channel state map</param>
        public void SetChannelInfo(string name, IChannelLayoutDescription channelLayoutDescription, NorneMex.Core.Streams.ChannelStateMap channelStateMap)
        {
            this.ArrayName = name;
            if (this.settings != null)
            {
                // update selection channel list
                this.SetLayout(channelLayoutDescription, channelStateMap.GetSelectedChannelIDs());

                // check if new Input Channel Layout contains electrode pairs...
                bool keep = true;
                // An empty pair list keeps keep true. A single pair with a channel missing from
                // the new layout clears all pairs, not only that one.
                foreach (var item in this.ElectrodePairs)
                {
                    keep = channelLayoutDescription.ContainsChannel(item.Channel1.ID) &&
                           channelLayoutDescription.ContainsChannel(item.Channel2.ID);
                    if (keep == false)
                        break;
                }

                // if not clear to create a new Input Channel Layout....
                if (keep == false)
                {
                    this.ClearAllOperations();
                }

                // The event is raised even when nothing changed. It carries a null layout when no
                // pairs remain.
                this.OnOutputChannelLayoutChanged(new OutputChannelLayoutChangeEventArgs(
                    GetChannelLayout(this.settings.PairwiseChannelOperations)));
            }
        }

        /// <summary>
        /// When a cross-channel operation will be execute, this function will
        /// compute and returned a new instance of input layout
        /// </summary>
        public IChannelLayoutDescription GetOutputChannelLayoutDescription()
        {
            if (this.settings != null)
            {
                return GetChannelLayout(this.settings.PairwiseChannelOperations);
            }

            return null;
        }

        /// <summary>
        /// Called to reset to how channel information
        /// </summary>
        public void ResetChannelInfo()
        {
            this.ArrayName = string.Empty;
            // Only the selectable electrodes are cleared here. The pairs stay, so the raised
            // layout still reflects them.
            this.Electrodes.Clear();
            this.OnOutputChannelLayoutChanged(new OutputChannelLayoutChangeEventArgs(
                GetChannelLayout(this.settings.PairwiseChannelOperations)));
        }
        #endregion ICrossChannelOperationViewModel
    }
}
