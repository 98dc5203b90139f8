using System;
using System.Collections.Generic;
using YAXLib;

namespace BetaScreen.Analysis {
  /// <summary>
  ///   Configuration providing paramtrs of spike delector algorithm.
  /// </summary>
  public class PropertySpikeDetector {
    #region  -----------  public  --------------------------------------------

    /// <summary>
    /// Defines polarity of spikes which are accepted as "spike".
    /// </summary>
    public enum enTarget {
      Positive,
      Negative,
      Any
    };

    private enTarget _target;


    /// <summary>
    /// Notifies that a setting for processing algorithms has changed.
    /// </summary>
    public event Action EvtAlgorithmSettingsChanged;


    /// <summary>
    /// Polairty of spikes after amplifier.
    /// </summary>
    public enTarget Target {
      get { return _target;  }
      set {
        // Every assignment raises the event, even when the value is unchanged.
        _target = value;
        EvtAlgorithmSettingsChanged?.Invoke();
      }
    }


    private int _stdDevFactor;


    /// <summary>
    /// Threshold are defined as multiple of the standard deviation.
    /// Value is given in percent of the St.-Dev.
    /// Example: 500 results in 5x St.-Dev
    /// </summary>
    public int StdDevFactor {
      get { return _stdDevFactor; }
      set {
        _stdDevFactor = value;
        EvtAlgorithmSettingsChanged?.Invoke();
      }
    }


    /// <summary>
    /// TimeRange after a spike is detected in which no furhter spikes are accepted.
    /// </summary>
    public long DeadTime {
      get { return _deadTime;  }
      set { _deadTime = value; EvtAlgorithmSettingsChanged?.Invoke(); }
    }


    private long _deadTime;


    private long _measureTime;


    /// <summary>
    /// Time in microseconds during which St-Dev and mean are determined.
    /// </summary>
    public long MeasureTime {
      get { return _measureTime; }
      // Private setter: only the constructor and DeepCopy change it.
      private set {
        _measureTime = value;
        EvtAlgorithmSettingsChanged?.Invoke();
      }
    }


    private long _tick;


    /// <summary>
    /// Time distance in microseconds beween two ticks.
    /// </summary>
    public long Tick {
      get { return _tick; }
      // Tick, ConversionFactor and NotificationInterval raise no change event, unlike the other
      // settings.
      set { _tick = value; }
    }


    private long _conversionFactor;

    /// <summary>
    ///   Conversion factor between SampleValue and Volt.
    /// </summary>

    public long ConversionFactor { get { return _conversionFactor; } set { _conversionFactor = value; } }


    private int _notificationInterval;


    /// <summary>
    ///   Analysis threads will send notification every notificationIntervall samples.
    /// </summary>
    public int NotificationInterval {
      get { return _notificationInterval; }
      set { _notificationInterval = value; }
    }


    public PropertySpikeDetector() {
      // No handler can be attached yet, so these assignments notify nobody.
      Target = enTarget.Any;
      StdDevFactor = 500;    // 5x st.-dev.
      DeadTime = 50000;      // 50ms
      MeasureTime = 500000;  // 500ms
      Tick = 0;
      ConversionFactor = 1;
      NotificationInterval = 500000;
    }

    public void DeepCopy(PropertySpikeDetector source) {
      // Raises EvtAlgorithmSettingsChanged once per notifying property, four times in all.
      CopyUserConfigFrom(source);
      MeasureTime = source.MeasureTime;
      NotificationInterval = source.NotificationInterval;
      Tick = source.Tick;
      ConversionFactor = source.ConversionFactor;
    }

    /// <summary>
    /// Copies only the three values that Write persists.
    /// </summary>
    public void CopyUserConfigFrom(PropertySpikeDetector source) {
      Target = source.Target;
      StdDevFactor = source.StdDevFactor;
      DeadTime = source.DeadTime;
    }


    const string  c_szID                 = "PropertySpikeDetector";
    const string  c_szAttrVer            = "Version";
    const int     c_nXmlVer              = 1;
    const string  c_szNameTarget         = "Target";
    const string  c_szNameStdDevFactor   = "StdDevFactor";
    const string  c_szNameDeadTime       = "DeadTime";



    public void Write(System.Xml.XmlWriter writer) {
      writer.WriteStartElement(c_szID);
      {
        // Only Target, StdDevFactor and DeadTime are persisted, under format version 1.
        writer.WriteAttributeString(c_szAttrVer, c_nXmlVer.ToString());
        writer.WriteElementString(c_szNameTarget,         Target.ToString());
        writer.WriteElementString(c_szNameStdDevFactor,   StdDevFactor.ToString());
        writer.WriteElementString(c_szNameDeadTime,       DeadTime.ToString());
      }
      writer.WriteEndElement();
    }


    public void Read(System.Xml.XmlReader reader) {
      reader.Read();
      // Called for its move to the content node; the result is not used.
      reader.IsStartElement();
      if(c_szID == reader.Name) {
        int ver = int.Parse(reader.GetAttribute(c_szAttrVer));
      }
      else {
        // Any other root element aborts reading with FieldAccessException.
        throw new System.FieldAccessException("CLF: Unexpected XML type, expected PropertySpikeDetector");
      }

      // Stops at the matching end element; unknown and empty elements are skipped, and missing
      // values keep their current setting.
      while(reader.Read()) {
        if(    (reader.NodeType == System.Xml.XmlNodeType.EndElement) 
            && (reader.Name == c_szID) ) {
          break;    // end elmentet read until end of input
        }
        else if(    (reader.NodeType == System.Xml.XmlNodeType.Element) 
                 && !reader.IsEmptyElement) {
          // Enum.Parse expects the names written by Target.ToString() and throws on other text;
          // the number conversions throw on malformed text.
          if      (c_szNameTarget       == reader.Name) Target    = (enTarget)Enum.Parse(typeof(enTarget), reader.ReadString());
          else if (c_szNameStdDevFactor == reader.Name) StdDevFactor    = System.Xml.XmlConvert.ToInt32(reader.ReadString());
          else if (c_szNameDeadTime     == reader.Name) DeadTime        = System.Xml.XmlConvert.ToInt64(reader.ReadString());
        }
      }
    }

    #region  -----------  static  --------------------------------------------

    private const string c_szBetaTargetPositive = "Positive Spikes";
    private const string c_szBetaTargetNegative = "Negative Spikes";
    private const string c_szBetaTargetAll      = "All Spikes";


    public static enTarget? TranslateExperimentMode(string mode) {
      // Exact, case-sensitive match; mode must not be null, and unknown text yields null.
      if (mode.Equals(c_szBetaTargetPositive)) {
        return enTarget.Positive;
      }
      else if(mode.Equals(c_szBetaTargetNegative)) {
        return enTarget.Negative;
      }
      else if(mode.Equals(c_szBetaTargetAll)) {
        return enTarget.Any;
      }
      else {
        return null;
      }
    }


    public static string TranslateExperimentMode(enTarget target) {
      switch(target) {
        case enTarget.Positive:
          return c_szBetaTargetPositive;
        case enTarget.Negative:
          return c_szBetaTargetNegative;
        case enTarget.Any:
          return c_szBetaTargetAll;
        // Values outside the enum map to null.
        default :
          return null;
      }
    }


    /// <summary>
    ///   Return the target property of the detection algorithm as string list.
    /// </summary>
    public static IReadOnlyList<string> TargetsAS() {
      // A new list on each call, with "All Spikes" first, unlike the enum order.
      return new List<string> { c_szBetaTargetAll, c_szBetaTargetPositive, c_szBetaTargetNegative };
    }
    #endregion -----------  static  -------------------------------------------
  }
}
#endregion   -----------  public  ------------------------------------------
