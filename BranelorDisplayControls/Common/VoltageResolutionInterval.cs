namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// The voltage range a display shows, from minus to plus the value.
    /// </summary>
    public class VoltageResolutionInterval
    {
        /// <summary>
        /// Creates a voltage range of 100 µV.
        /// </summary>
        public VoltageResolutionInterval() : this(100)
        {
        }

        /// <summary>
        /// Creates a voltage range of the given value.
        /// </summary>
        /// <param name="valueInMicroVolt">the value in µV</param>
        public VoltageResolutionInterval(int valueInMicroVolt)
        {
            ActualValueInMicroVolt = valueInMicroVolt;
        }

        /// <summary>
        /// Gets or sets the value in µV.
        /// </summary>
        public int ActualValueInMicroVolt { get; set; }
    }
}
