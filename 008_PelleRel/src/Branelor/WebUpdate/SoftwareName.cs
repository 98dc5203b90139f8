/*
 * Maps each software enum value to a display name and back. Get turns a value into its display
 * name and falls back to the enum member name. Parse accepts either a display name or an enum
 * member name. The shared lookup table is filled once by the static constructor before either
 * method can run.
 */
namespace Branelor.WebUpdate
{
  using System;

  using CaldaNor;

public static class SoftwareName
  {
    public enum enSoftwareName
    {
      Test,
      BetaScreenAnalyzer,
      BetaScreenExperimenter,
      Cardio2D,
      Cardio2DPlus,
      CmosMeaControl,
      CmosMeaTools,
      HiClamp,
      SolneNorAnalyzer,
      SolneNorDataManager,
      SolneNorExperimenter,
      SolneNorVideoControl,
      MultiwellAnalyzer,
      MultiwellScreen,
      PatchServer,
      W2100Config,

      // names used by the analyzer (024)
      BSA = BetaScreenAnalyzer,
      /// <summary>
      /// An alias has the same value as its target, so it is the same key in the table:
      /// Get(Analyzer) returns "SolneNor Analyzer".
      /// </summary>
      Analyzer = SolneNorAnalyzer
    }

    private static BiDirectionalDictionary<enSoftwareName, string> names;

    public static string Get(enSoftwareName name)
    {
      if (names.TryGetValue(name, out string result))
      {
        return result;
      }

      return name.ToString();
    }

    /// <summary>
    /// Display names are tried first, so "Cardio2D+" gives Cardio2DPlus. Enum.TryParse comes next;
    /// here it is case-sensitive and also accepts member names such as "BSA" as well as numeric
    /// text. Anything else throws ArgumentException.
    /// </summary>
    public static enSoftwareName Parse(string name)
    {
      if (names.TryGetKey(name, out enSoftwareName key))
      {
        return key;
      }

      if (Enum.TryParse<enSoftwareName>(name, out key))
      {
        return key;
      }

      throw new ArgumentException(name + " is not the name of a software");
    }

    static SoftwareName()
    {
      var names = new BiDirectionalDictionary<enSoftwareName, string>();
      names.Add(enSoftwareName.Test, "Test");
      names.Add(enSoftwareName.BetaScreenAnalyzer, "Beta-Screen Analyzer");
      names.Add(enSoftwareName.BetaScreenExperimenter, "Beta-Screen Experimenter");
      names.Add(enSoftwareName.Cardio2D, "Cardio2D");
      names.Add(enSoftwareName.Cardio2DPlus, "Cardio2D+");
      names.Add(enSoftwareName.CmosMeaControl, "CMOS-MEA-Control");
      names.Add(enSoftwareName.CmosMeaTools, "CMOS-MEA-Tools");
      names.Add(enSoftwareName.HiClamp, "HiClamp");
      names.Add(enSoftwareName.SolneNorAnalyzer, "SolneNor Analyzer");
      names.Add(enSoftwareName.SolneNorDataManager, "SolneNor DataManager");
      names.Add(enSoftwareName.SolneNorExperimenter, "SolneNor Experimenter");
      names.Add(enSoftwareName.SolneNorVideoControl, "SolneNor VideoControl");
      names.Add(enSoftwareName.MultiwellAnalyzer, "Multiwell-Analyzer");
      names.Add(enSoftwareName.MultiwellScreen, "Multiwell-Screen");
      names.Add(enSoftwareName.PatchServer, "PatchServer");
      names.Add(enSoftwareName.W2100Config, "W2100 Config");

      // The field is assigned only after every entry has been added.
      SoftwareName.names = names;
    }
  }
}
