/*
 * Turns the program's command-line arguments into typed settings. The constructor registers three
 * boolean switches, one integer parameter and three string parameters on a parser and parses once.
 * The properties and getters then read each option's match state and value. An unmatched string
 * option comes back as null, and an unmatched trace level comes back as TraceLevel.Off.
 */
namespace AnalyzerMain
{
    using System.Diagnostics;
    using CaldaNor.CmdLineParser;

    // ReSharper disable once UnusedMember.Global
    public class AnalyzerCommandLineOptions
    {
        private readonly Option debugOption;
        private readonly Option traceLevelOption;
        private readonly Option testModeOption;
        private readonly Option thirdPartyVendor;
        private readonly Option fileToOpen;

        public bool IsDebugMode => debugOption.IsMatched;

        public Option ExperimentSetupOption { get; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public Option AutoLoadRawDataExplorer { get; }

        public bool IsTestMode => testModeOption.IsMatched;

        public AnalyzerCommandLineOptions(string[] commandLineArgs)
        {
            CmdLineParser parser = new CmdLineParser { ThrowInvalidOptionsException = false };

            debugOption = parser.AddBoolSwitch("-d", "DebugMode");
            testModeOption = parser.AddBoolSwitch("-t", "TestMode");
            traceLevelOption = parser.AddIntParameter("-l", "TraceLevel", false);
            thirdPartyVendor = parser.AddStringParameter("-tpv", "ThirdPartyVendor", false);
            fileToOpen = parser.AddStringParameter("-f", "File to Open", false);
            AutoLoadRawDataExplorer = parser.AddBoolSwitch("-r", "Auto load Raw Data Explorer");
            ExperimentSetupOption = parser.AddStringParameter("-exp", "Experiment Setup File", false);

            // Parse runs only after every option is registered, so the IsMatched and Value reads
            // in the properties and getters see its result; this class parses only here.
            parser.Parse(commandLineArgs);
        }

        public string GetThirdPartyVendor()
        {
            if (thirdPartyVendor.IsMatched)
            {
                return (string)thirdPartyVendor.Value;
            }
            return null;
        }

        public string GetFileToOpen()
        {
            if (fileToOpen.IsMatched)
            {
                return (string)fileToOpen.Value;
            }
            return null;
        }

        /// <summary>
        /// Maps -l values 0 to 4 onto Off, Error, Warning, Info and Verbose in that order. Any
        /// other number, for example 7 or -1, falls back to Error, while leaving -l out entirely
        /// gives Off.
        /// </summary>
        public TraceLevel GetTraceLevel()
        {
            if (traceLevelOption.IsMatched)
            {
                switch ((int)traceLevelOption.Value)
                {
                    case 0:   { return TraceLevel.Off; }
                    case 1:   { return TraceLevel.Error; }
                    case 2:   { return TraceLevel.Warning; }
                    case 3:   { return TraceLevel.Info; }
                    case 4:   { return TraceLevel.Verbose; }
                    default:  { return TraceLevel.Error; }
                }
            }

            return TraceLevel.Off;
        }
    }
}
