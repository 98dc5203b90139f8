using System.Collections.Generic;
using GalteLio.Parameter;

namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// A parameter the sweep parameter display can show, with the analyzer parameters it is made of.
    /// </summary>
    public class ParameterInfo
    {
        /// <summary>
        /// Creates the parameter.
        /// </summary>
        /// <param name="name">name shown</param>
        /// <param name="parameters">the analyzer parameters it is made of</param>
        public ParameterInfo(string name, List<EnSweepAnalyzerParameter> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        /// <summary>
        /// Gets the name shown.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the analyzer parameters it is made of.
        /// </summary>
        public List<EnSweepAnalyzerParameter> Parameters { get; private set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }
    }
}
