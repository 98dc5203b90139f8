/*
 * Options are registered through the Add methods into a dictionary keyed by name, and Parse walks
 * the argument array once, looking each argument up in that dictionary. A switch sets its Value to
 * true, while a parameter consumes the following argument as a string or as an int. After the
 * walk, each required option is checked for a match. Every problem goes through Invalid, which
 * either throws or lets Parse skip the argument, depending on ThrowInvalidOptionsException, so
 * options must be added before Parse is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CaldaNor.CmdLineParser
{
    /// <summary>
    /// Parses command line arguments into the options added before.
    /// A switch stands alone ("-d"); a parameter takes the next argument as its value ("-l 3").
    /// </summary>
    public class CmdLineParser
    {
        /// <summary>
        /// Names compare ignoring case, so "-D" matches an option added as "-d".
        /// </summary>
        private readonly Dictionary<string, Option> options = new Dictionary<string, Option>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// If true, Parse throws an ArgumentException for an unknown option, a missing or malformed value
        /// and a missing required parameter; otherwise such arguments are skipped.
        /// </summary>
        public bool ThrowInvalidOptionsException { get; set; }

        public CmdLineParser()
        {
            // Strict by default: the first problem aborts Parse with an exception.
            ThrowInvalidOptionsException = true;
        }

        public Option AddBoolSwitch(string name, string description)
        {
            return Add(new Option(name, description, false, Option.OptionType.BoolSwitch));
        }

        public Option AddIntParameter(string name, string description, bool required)
        {
            return Add(new Option(name, description, required, Option.OptionType.IntParameter));
        }

        public Option AddStringParameter(string name, string description, bool required)
        {
            return Add(new Option(name, description, required, Option.OptionType.StringParameter));
        }

        public void Parse(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Option option;
                // Every argument at an option position is treated as a name, so a stray value such
                // as "3" without a preceding "-l" is reported as unknown.
                if (!options.TryGetValue(args[i], out option))
                {
                    Invalid("Unknown option: " + args[i]);
                    continue;
                }

                if (option.Type == Option.OptionType.BoolSwitch)
                {
                    option.Value = true;
                    option.IsMatched = true;
                    continue;
                }

                // For args {"-l"}, i+1 = 1 >= 1, so the parameter has no value.
                if (i + 1 >= args.Length)
                {
                    Invalid("Missing value of option " + option.Name);
                    continue;
                }

                // The pre-increment consumes the value so the loop's i++ moves past it:
                // {"-l","3","-d"} reads "3" at i=1 and resumes at i=2. The next argument is taken
                // even if it is itself an option name.
                string value = args[++i];
                if (option.Type == Option.OptionType.StringParameter)
                {
                    option.Value = value;
                    option.IsMatched = true;
                }
                else
                {
                    int number;
                    // Integer style with the invariant culture accepts surrounding whitespace and
                    // a leading sign; text outside the int range fails.
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        option.Value = number;
                        option.IsMatched = true;
                    }
                    else
                    {
                        // A rejected number leaves IsMatched false, so in lenient mode a required
                        // int parameter is also reported as missing below.
                        Invalid("Value of option " + option.Name + " is not a number: " + value);
                    }
                }
            }

            foreach (Option option in options.Values)
            {
                if (option.IsRequired && !option.IsMatched)
                    Invalid("Missing option " + option.Name + " (" + option.Description + ")");
            }
        }

        private Option Add(Option option)
        {
            // Dictionary.Add throws ArgumentException when two names are equal ignoring case.
            options.Add(option.Name, option);
            return option;
        }

        private void Invalid(string message)
        {
            // In lenient mode the message is dropped and the caller continues.
            if (ThrowInvalidOptionsException)
                throw new ArgumentException(message);
        }
    }
}
