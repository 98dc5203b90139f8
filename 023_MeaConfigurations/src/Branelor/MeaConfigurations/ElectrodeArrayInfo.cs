using YAXLib;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Position of one electrode array on the device and its display grid. The parameterless
    /// constructor lets YAXLib create instances when deserializing.
    /// </summary>
    public class ElectrodeArrayInfo
    {
        public int ArrayIndex { get; private set; }                             // array ID

        /// <summary>
        /// for example "MC_Card" or [serialnumber]
        /// </summary>
        public string ArrayName { get; set; }

        /// <summary>
        /// For example "Array" or "Group" or ""
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = "")]
        public string ArrayLabelPrefix { get; set; }

        public string ArrayCreationType { get; set; }                           // Linear, Layout or Wireless

        public int ArrayGridColumn { get; private set; }                        // array column on device (if we have multiple arrays present?) , e.g. 1; integer
        public int ArrayGridRow { get; private set; }                           // array row on device (if we have multipel arrays present?) , e.g. 3; integer
        public int DisplayGridColumns { get; set; }                             // array columns e.g. 4; integer
        public int DisplayGridRows { get; set; }                                // array rows e.g. 4; integer
        /// <summary>
        /// With Ignore, a missing element in the serialized data takes the DefaultValue instead of
        /// raising an error.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsPlaceholder { get; set; }
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int NumberOfGroups { get; set; }

        public ElectrodeArrayInfo()
        {
        }

        public ElectrodeArrayInfo(int arrayIndex, string arrayName, string prefix, string arrayCreationType, int arrayGridColumn, 
                int arrayGridRow, int displayGridColumns, int displayGridRows, bool isPlaceholder=false, int numberOfGroups=0)
        {
            ArrayIndex = arrayIndex;   // e.g. 1
            ArrayName = arrayName;
            ArrayLabelPrefix = prefix;
            ArrayCreationType = arrayCreationType;
            ArrayGridColumn = arrayGridColumn; // =0 usually -> one column
            ArrayGridRow = arrayGridRow;  // =0 usially -> one row
            DisplayGridColumns = displayGridColumns;   // e.g. 4 electrodes per column (4 for 4x4 layout)
            DisplayGridRows = displayGridRows;
            IsPlaceholder = isPlaceholder;
            NumberOfGroups = numberOfGroups;
        }

        /// <summary>
        /// Every field is a value type or a string, so the copy shares no mutable state with the
        /// original.
        /// </summary>
        public ElectrodeArrayInfo Copy()
        {
            return new ElectrodeArrayInfo(
                ArrayIndex, ArrayName, ArrayLabelPrefix, ArrayCreationType, ArrayGridColumn, ArrayGridRow, 
                DisplayGridColumns, DisplayGridRows, IsPlaceholder, NumberOfGroups
            );
        }

        public void SetArrayLayout(int displayGridColumns, int displayGridRows)
        {
            DisplayGridColumns = displayGridColumns;
            DisplayGridRows = displayGridRows;
        }

        /// <summary>
        /// Get ElectrodeArrayInfo for a single array with given name (= 60elec case, = [deviceId])
        /// </summary>
        /// <returns></returns>
        public static ElectrodeArrayInfo GetSingleArrayInfo(string arrayName)
        {
            // A 1x1 display grid at array position 0,0 with index 0. ArrayLabelPrefix stays null
            // here, not the empty string used when it is missing from serialized data.
            return new ElectrodeArrayInfo
            {
                ArrayGridColumn = 0,
                ArrayGridRow = 0,
                ArrayIndex = 0,
                ArrayName = arrayName,
                ArrayCreationType = "",
                DisplayGridColumns = 1,
                DisplayGridRows = 1,
                IsPlaceholder = false,
                NumberOfGroups = 0
            };
        }

        /// <summary>
        /// Only the name and placeholder flag change; index, position and display grid stay as they
        /// were.
        /// </summary>
        public void OverWriteArrayName(string serialNumber, bool isEmpty)
        {
            ArrayName = serialNumber;
            IsPlaceholder = isEmpty;
        }
    }
}
