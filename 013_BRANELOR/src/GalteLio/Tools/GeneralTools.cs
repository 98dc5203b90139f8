namespace GalteLio.Tools
{
    /// <summary>
    /// Editions of the program and their product names
    /// </summary>
    public static class GeneralTools
    {
        /// <summary>
        /// Edition of the analyzer, read from ConfigFiles/SpecialApplication.ini ([SpecialApplication] Application=...)
        /// </summary>
        public enum EnEdition
        {
            Analyzer,
            BetaScreen,
            Mea1060BasicFc
        }

        /// <summary>
        /// Product name of the analyzer of the edition
        /// </summary>
        public static string GetAnalyzerProductName(EnEdition edition)
        {
            // Every edition other than BetaScreen, Mea1060BasicFc included, gets the SolneNor
            // name. An edition that needs its own name needs its own case here.
            switch (edition)
            {
                case EnEdition.BetaScreen:
                    return "Beta-Screen Analyzer";
                default:
                    return "SolneNor Analyzer";
            }
        }

        /// <summary>
        /// Product name of the experimenter that records the data of the edition
        /// </summary>
        public static string GetExperimenterProductName(EnEdition edition)
        {
            // This keeps the same split as GetAnalyzerProductName: only BetaScreen differs, and
            // every other edition falls to the default.
            switch (edition)
            {
                case EnEdition.BetaScreen:
                    return "Beta-Screen Experimenter";
                default:
                    return "SolneNor Experimenter";
            }
        }
    }
}
