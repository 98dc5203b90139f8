namespace CyriVan
{
    /// <summary>
    /// Carries a button state change to its receivers. A receiver refuses the change by setting
    /// StateChangeSucceeded to false.
    /// </summary>
    public class ButtonChangedEventArgs
    {
        /// <summary>Get hardware ID of the channel</summary>
        public int HardwareID { get; private set; }

        /// <summary>Get hardware ID of the channel without the offset of its head-stage</summary>
        public int HardwareIDWithoutOffset { get; private set; }

        /// <summary>Get serial number of the head-stage</summary>
        public string SerialNumber { get; private set; }

        /// <summary>Get the new state of the button</summary>
        public ButtonPanelItem.EnMeaButtonState ButtonState { get; private set; }

        /// <summary>Set to false by a receiver that refuses the new state</summary>
        public bool StateChangeSucceeded { get; set; }

        /// <summary>
        /// Create <see cref="ButtonChangedEventArgs"/> instance.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="hardwareIDWithoutOffset">hardware ID without head-stage offset</param>
        /// <param name="serialNumber">serial number of the head-stage</param>
        /// <param name="buttonState">new state of the button</param>
        public ButtonChangedEventArgs(int hardwareID, int hardwareIDWithoutOffset, string serialNumber, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            HardwareID = hardwareID;
            HardwareIDWithoutOffset = hardwareIDWithoutOffset;
            SerialNumber = serialNumber;
            ButtonState = buttonState;
            // True by default, so the change stands unless a receiver clears the flag; with no
            // receiver it always succeeds.
            StateChangeSucceeded = true;
        }
    }
}
