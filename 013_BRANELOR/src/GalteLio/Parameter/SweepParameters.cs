/*
 * Holds one sweep analyzer result: a hardware id, a timestamp and a map from parameter to value.
 * The long constructor puts its nine named values into a new dictionary and chains to the
 * dictionary constructor, so both paths set the same three properties.
 */
using System.Collections.Generic;

namespace GalteLio.Parameter;

/// <summary>
/// Helperclass that combines all available sweep analyzer parameter values
/// </summary>
public class SweepAnalyzerEvent
{
    /// <summary>
    /// Each argument is keyed by the enum member of the same name, so the argument order must match
    /// the parameter order.
    /// </summary>
    public SweepAnalyzerEvent(int hwid, double timestamp, double minimum, double maximum, double peakPeak, double timeMinimum, double timeMaximum, double slope, double slope1090, double slope2080, double slope3070):
        this(hwid, timestamp, new Dictionary<EnSweepAnalyzerParameter, double>
        {
            { EnSweepAnalyzerParameter.Minimum, minimum },
            { EnSweepAnalyzerParameter.Maximum, maximum },
            { EnSweepAnalyzerParameter.PeakPeak, peakPeak },
            { EnSweepAnalyzerParameter.TimeMinimum, timeMinimum },
            { EnSweepAnalyzerParameter.TimeMaximum, timeMaximum },
            { EnSweepAnalyzerParameter.Slope, slope },
            { EnSweepAnalyzerParameter.Slope1090, slope1090 },
            { EnSweepAnalyzerParameter.Slope2080, slope2080 },
            { EnSweepAnalyzerParameter.Slope3070, slope3070 }
        })
    {
    }

    public SweepAnalyzerEvent(int hwid, double timestamp, Dictionary<EnSweepAnalyzerParameter, double> parameterValues)
    {
        Hwid = hwid;
        Timestamp = timestamp;
        // The caller's dictionary is stored by reference, so later changes the caller makes show
        // through ParameterValues.
        ParameterValues = parameterValues;
    }
        
    public int Hwid { get; }

    public double Timestamp { get; } 

    public Dictionary<EnSweepAnalyzerParameter, double> ParameterValues { get; }
}
