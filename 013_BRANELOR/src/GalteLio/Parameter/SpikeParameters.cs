using System.Collections.Generic;

namespace GalteLio.Parameter;

/// <summary>
/// Contains the spike analysis parameter values for one channel at a certain time
/// </summary>
public class SpikeAnalyzerEvent(int id, List<SpikeAnalyzerData> analyzerData)
{
    public int ID { get; private set; } = id;

    /// <summary>
    /// The caller's list is stored by reference, so the caller's changes to it show up here; the
    /// whole list can also be replaced.
    /// </summary>
    public List<SpikeAnalyzerData> AnalyzerData { get; set; } = analyzerData;
}

/// <summary>
/// Lists all available parameters of the spike analyzer
/// </summary>
public class SpikeAnalyzerData(long timestamp, double isi, double frequency, double number)
{
    public long timestamp = timestamp;
    public double isi = isi;
    public double frequency = frequency;
    public double number = number;
}
