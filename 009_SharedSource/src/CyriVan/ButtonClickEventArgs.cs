namespace CyriVan
{
    /// <summary>
    /// Raised by ButtonPanelItem after the button's state has already toggled. The panel reads the
    /// key flags to pass the new state on to the row (Shift) or the column (Ctrl).
    /// </summary>
    public class ButtonClickEventArgs
    {
        /// <summary>Get the clicked button</summary>
        public ButtonPanelItem PanelItem { get; private set; }

        /// <summary>Get whether the Shift key was pressed (select the row)</summary>
        public bool IsShiftKey { get; private set; }

        /// <summary>Get whether the Ctrl key was pressed (select the column)</summary>
        public bool IsCtrlKey { get; private set; }

        /// <summary>
        /// Create <see cref="ButtonClickEventArgs"/> instance.
        /// </summary>
        /// <param name="panelItem">the clicked button</param>
        /// <param name="isShiftKey">Shift key pressed</param>
        /// <param name="isCtrlKey">Ctrl key pressed</param>
        public ButtonClickEventArgs(ButtonPanelItem panelItem, bool isShiftKey, bool isCtrlKey)
        {
            PanelItem = panelItem;
            IsShiftKey = isShiftKey;
            IsCtrlKey = isCtrlKey;
        }
    }
}
