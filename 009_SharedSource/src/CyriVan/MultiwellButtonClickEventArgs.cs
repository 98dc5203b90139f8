using System;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace CyriVan
{
    /// <summary>
    /// Identifies the clicked electrode by well index plus row and column inside that well's array.
    /// </summary>
    public class MultiwellButtonClickEventArgs
    {
        /// <summary>Get multiwell index</summary>
        public int MultiwellIndex { get; private set; }

        /// <summary>Get Array row</summary>
        public int ArrayRow { get; private set; }

        /// <summary>Get Array Colums</summary>
        public int ArrayColumn { get; private set; }
        
        /// <summary>Get button panel settings</summary>
        public ButtonPanelSettings ButtonPanelSettings { get; private set; }
        
        public ButtonPanelItem ButtonPanelItem { get; private set; }

        /// <summary>
        /// The constructor sets this to true. A handler can set it to false, and the raiser can
        /// read it back after the handlers have run.
        /// </summary>
        public bool ButtonClickSucceeded { get; set; }
        
        /// <summary>
        /// Create <see cref="MultiwellButtonClickEventArgs"/> instance.
        /// </summary>
        /// <param name="multiwellIndex">Multiwell Location Index</param>
        /// <param name="arrayRow">Electrode Array Row</param>
        /// <param name="arrayColumn">Electrode Array Column</param>
        /// <param name="buttonPanelItem">Button Panel Item instacne.</param>
        public MultiwellButtonClickEventArgs(int multiwellIndex, int arrayRow, int arrayColumn, ButtonPanelItem buttonPanelItem)
        {
            MultiwellIndex = multiwellIndex;
            ArrayRow = arrayRow;
            ArrayColumn = arrayColumn;
            ButtonPanelItem = buttonPanelItem;
            ButtonClickSucceeded = true;
        }
    }
}
