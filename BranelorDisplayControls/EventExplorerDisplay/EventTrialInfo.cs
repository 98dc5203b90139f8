namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// Names a group of event panels: their category and, for SMART events, the trial.
    /// </summary>
    public class EventTrialInfo
    {
        /// <summary>
        /// Creates the group name.
        /// </summary>
        /// <param name="category">category of the events</param>
        /// <param name="trialID">ID of the trial; 0 if the events belong to no trial</param>
        /// <param name="trialName">name of the trial</param>
        public EventTrialInfo(EventPlotInfos.EnEventCategory category, int trialID, string trialName)
        {
            Category = category;
            TrialID = trialID;
            TrialName = trialName;
        }

        /// <summary>
        /// Gets the category of the events.
        /// </summary>
        public EventPlotInfos.EnEventCategory Category { get; private set; }

        /// <summary>
        /// Gets the ID of the trial.
        /// </summary>
        public int TrialID { get; private set; }

        /// <summary>
        /// Gets the name of the trial.
        /// </summary>
        public string TrialName { get; private set; }
    }
}
