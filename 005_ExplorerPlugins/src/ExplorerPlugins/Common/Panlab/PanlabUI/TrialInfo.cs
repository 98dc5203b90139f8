/*
 * Read-only trial entry pairing an ID with a name. ID -1 marks the "all trials" choice, and
 * ToString supplies the name shown in lists.
 */
using WpfTools.MVVM;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
    public class TrialInfo : ViewModelBase
    {
        public TrialInfo(int trialID, string trialName)
        {
            TrialID = trialID;
            TrialName = trialName;
        }

        public string TrialName { get; }
        public int TrialID { get; }

        public bool AllTrials => TrialID == -1;

        public override string ToString()
        {
            return TrialName;
        }
    }
}
