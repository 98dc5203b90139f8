namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// An event panel was selected or deselected.
    /// </summary>
    public class EventPanelSelectionEventArgs
    {
        /// <summary>
        /// Creates the event arguments.
        /// </summary>
        /// <param name="eventName">name of the events of the panel</param>
        /// <param name="selected">whether the panel was selected</param>
        public EventPanelSelectionEventArgs(string eventName, bool selected)
        {
            EventName = eventName;
            Selected = selected;
        }

        /// <summary>
        /// Gets the name of the events of the panel.
        /// </summary>
        public string EventName { get; private set; }

        /// <summary>
        /// Gets whether the panel was selected.
        /// </summary>
        public bool Selected { get; private set; }
    }
}
