/*
 * Holds the list of pairwise operations for the cross-channel instrument and supports copying it,
 * looking up operations by ID and removing them by ID. Only the constructors replace the list
 * itself; callers change its contents directly or through RemoveOperation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;


namespace CommonInstruments.CommonCrossChannelInstrument
{
    public class PairwiseChannelSettings : CrossChannelOperationSettings
    {
        public IList<SinglePairwiseChannelOperation> PairwiseChannelOperations { get; private set; }

        public override CrossChannelOperationTypeEnum Type { get { return CrossChannelOperationTypeEnum.PairwiseChannel; } }

        public override CrossChannelOperationSettings GetDeepCopy()
        {
            // The cast works because the list is always a List, created in a constructor. The copy
            // gets a new list of new SinglePairwiseChannelOperation objects, so adding to or
            // removing from the copy leaves this list unchanged.
            var settings = new PairwiseChannelSettings((IReadOnlyCollection<SinglePairwiseChannelOperation>)this.PairwiseChannelOperations);
            return settings;
        }

        public PairwiseChannelSettings()
        {
            this.PairwiseChannelOperations = new List<SinglePairwiseChannelOperation>();
        }

        public PairwiseChannelSettings(IReadOnlyCollection<SinglePairwiseChannelOperation> operations)
        {
            this.PairwiseChannelOperations = new List<SinglePairwiseChannelOperation>();
            // Keeps the source order, which later decides the grid positions in the layout.
            foreach (var operation in operations)
            {
                // Each copy is built from its source's Channel1, Channel2 and Operation.
                var newOperation = new SinglePairwiseChannelOperation(operation.Channel1, operation.Channel2, operation.Operation);
                this.PairwiseChannelOperations.Add(newOperation);
            }
        }

        public bool ContainsOperation(SinglePairwiseChannelOperation operation)
        {
            // Two operations count as equal by ID alone, not by object reference.
            return this.PairwiseChannelOperations.Any(p => p.ID == operation.ID);
        }

        public void RemoveOperation(SinglePairwiseChannelOperation operation)
        {
            // Removes only the first operation with a matching ID, and does nothing when there is
            // no match.
            var pairwiseChannelOperation = this.PairwiseChannelOperations.FirstOrDefault(p => p.ID == operation.ID);

            if (pairwiseChannelOperation != null)
                this.PairwiseChannelOperations.Remove(pairwiseChannelOperation);
        }
    }
}
