using System.ComponentModel;

namespace GalteLio.Parameter;

/// <summary>
/// Specifies a human readable variant of the parameter name, the conversion factor, the measure unit of
/// the converted value and how many decimal places are to be displayed.
/// This information is used for importing and exporting parameter values and for displaying parameter values in the GUI.
/// If no ParameterDescription is specified the name of the enumeration element will be used as name, the conversion factor will be 1, the measure unit an empty string and the precision 2.
/// Example: ParameterDescription("Slope1090", 0.9 / 1000.0, "mV/ms", 2).
/// </summary>
public class ParameterDescription(string name, double conversionFactor, string unit, int precision) : DescriptionAttribute
{
    /// <summary>
    /// All four values are fixed by the attribute arguments and cannot be changed afterwards.
    /// </summary>
    public string NameForExport { get; private set; } = name;

    /// <summary>
    /// Example from the summary above: 0.9 / 1000.0 gives a factor of 0.0009 for "mV/ms".
    /// </summary>
    public double ConversionFactorForExport { get; private set; } = conversionFactor;

    public string UnitForExport { get; private set; } = unit;

    /// <summary>
    /// Number of decimal places to display, for example 2.
    /// </summary>
    public int Precision { get; private set; } = precision;
}
