namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Where the data of a started processing ends: in the analyzer's instruments (the analysis an explorer starts)
    /// or in the explorer's view only.
    /// </summary>
    public enum EnumDataEndType
    {
        /// <summary>
        /// StartDataProcessingEventArgs yields Analyzer when processing is started from an
        /// explorer, and Explorer otherwise.
        /// </summary>
        Explorer,
        Analyzer
    }
}
