namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Operation Type
    /// </summary>
    public enum CrossChannelOperationTypeEnum
    {
        /// <summary>
        /// Remove reference voltage from enties selected channels
        /// </summary>
        SimpleReference = 0,

        /// <summary>
        /// Remove calculated reference from entire selected set of channels
        /// </summary>
        ComplexReference = 1,

        /// <summary>
        /// Calculate difference channel of between a pair of channels 
        /// </summary>
        PairwiseChannel = 2
    }
}
