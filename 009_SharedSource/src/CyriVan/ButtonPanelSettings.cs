using System.Windows;
using Branelor.MeaConfigurations;

namespace CyriVan
{
    /// <summary>
    /// Settings of a button panel: the layout it shows, which array of it, and the size of the grid.
    /// </summary>
    public class ButtonPanelSettings
    {
        /// <summary>Get the MEA layout</summary>
        public MeaLayout Layout { get; private set; }

        /// <summary>Get or set number of button rows</summary>
        public int Rows { get; set; }

        /// <summary>Get or set number of button columns</summary>
        public int Columns { get; set; }

        /// <summary>Get or set size of a button</summary>
        public Size CellSize { get; set; }

        /// <summary>Get or set index of the shown array in the layout</summary>
        public int MultiwellArrayIndexInDisplayArray { get; set; }

        /// <summary>Get or set index of the array in the multiwell MEA, if the layout is a single well of it</summary>
        public int MultiwellArrayIndexForSingleArrayOfMultiwellMea { get; set; }

        /// <summary>Get whether the layout is a single well of a multiwell MEA</summary>
        public bool IsSingleWellFromMultiwell { get; private set; }

        /// <summary>
        /// Settings for the first array of a layout.
        /// </summary>
        /// <param name="layout">the MEA layout</param>
        public ButtonPanelSettings(MeaLayout layout) : this(layout, 0, false)
        {
        }

        /// <summary>
        /// Settings for an array of a layout: the grid is the display grid of that array.
        /// </summary>
        /// <param name="layout">the MEA layout</param>
        /// <param name="multiwellArrayIndex">index of the array</param>
        /// <param name="isSingleWellFromMultiwell">the layout is a single well of a multiwell MEA</param>
        public ButtonPanelSettings(MeaLayout layout, int multiwellArrayIndex, bool isSingleWellFromMultiwell)
        {
            // layout must not be null. Rows and Columns are read from it here, and later changes
            // to the layout do not update them.
            Layout = layout;
            MultiwellArrayIndexInDisplayArray = multiwellArrayIndex;
            // MultiwellArrayIndexForSingleArrayOfMultiwellMea is set by neither constructor, so it
            // stays 0 until assigned.
            IsSingleWellFromMultiwell = isSingleWellFromMultiwell;
            // Copies of the layout's display grid; the panel view model overwrites them through
            // its own setters.
            Rows = layout.DisplayGridRows(multiwellArrayIndex);
            Columns = layout.DisplayGridColumns(multiwellArrayIndex);
        }
    }
}
