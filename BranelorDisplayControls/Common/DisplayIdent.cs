namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// Identifies one channel display: its slot in the display grid and the hardware channel shown there.
    /// </summary>
    public class DisplayIdent
    {
        /// <summary>
        /// Creates the identifier of the display in the given slot.
        /// </summary>
        /// <param name="row">row of the slot</param>
        /// <param name="column">column of the slot</param>
        /// <param name="hardwareID">hardware ID of the channel shown</param>
        public DisplayIdent(int row, int column, int hardwareID)
        {
            Row = row;
            Column = column;
            HardwareID = hardwareID;
        }

        /// <summary>
        /// Gets the row of the slot.
        /// </summary>
        public int Row { get; private set; }

        /// <summary>
        /// Gets the column of the slot.
        /// </summary>
        public int Column { get; private set; }

        /// <summary>
        /// Gets the hardware ID of the channel shown.
        /// </summary>
        public int HardwareID { get; private set; }
    }
}
