namespace CaldaNor.CmdLineParser
{
    /// <summary>
    /// Command line option: a switch ("-d") or a parameter with a value ("-l 3").
    /// </summary>
    public class Option
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public bool IsRequired { get; private set; }

        /// <summary>
        /// True if the option was found on the command line.
        /// </summary>
        public bool IsMatched { get; internal set; }

        /// <summary>
        /// Parsed value: true for a switch, the int or string for a parameter.
        /// </summary>
        public object Value { get; internal set; }

        internal OptionType Type { get; private set; }

        internal enum OptionType
        {
            BoolSwitch,
            IntParameter,
            StringParameter
        }

        internal Option(string name, string description, bool isRequired, OptionType type)
        {
            Name = name;
            Description = description;
            IsRequired = isRequired;
            Type = type;
        }
    }
}
