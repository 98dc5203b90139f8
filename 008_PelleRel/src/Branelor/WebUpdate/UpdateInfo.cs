/*
 * Holds the published versions of one software and answers how they relate to the installed
 * version held in ReferenceVersion. Read fills Versions and sorts them in ascending order, and
 * every query relies on that order. A query finds the first entry newer than ReferenceVersion and
 * treats it and all later entries as the newer versions. The update-level checks then inspect only
 * that tail.
 */
namespace Branelor.WebUpdate
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Linq;

  public class UpdateInfo
  {
    public List<VersionInfo> Versions { get; set; }

    public SoftwareUrlFile.SoftwareUrls SoftwareUrls { get; set; }

    /// <summary>
    /// Relies on ascending order, so the last entry is the highest version; returns null when there
    /// are no versions.
    /// </summary>
    public VersionInfo NewestVersion
    {
      get
      {
        if (Versions == null || Versions.Count == 0)
        {
          return null;
        }

        return Versions.Last();
      }
    }

    public VersionString ReferenceVersion { get; set; }

    public UpdateInfo()
    {
      Versions = new List<VersionInfo>();
      ReferenceVersion = new VersionString(1, 0, 0, "0");
    }

    public UpdateInfo(string currentVersion)
    {
      Versions = new List<VersionInfo>();
      if (VersionString.TryParse(currentVersion, out VersionString version).IsOK())
      {
        ReferenceVersion = version;
      }
      else
      {
        ReferenceVersion = new VersionString(1, 0, 0, "0");
      }
    }

    public bool HasNewerVersion()
    {
      return GetStartIndexOfNewerVersions(ReferenceVersion) > -1;
    }

    public bool HasNonRegularUpdate()
    {
      var newerVersions = GetNewerVersions();
      if (newerVersions.Count > 0)
      {
        return newerVersions.Any(x => x.UpdateLevel != VersionInfo.enUpdateLevel.Regular);
      }

      return false;
    }

    public bool HasCritialUpdate()
    {
      var newerVersions = GetNewerVersions();
      if (newerVersions.Count > 0)
      {
        return newerVersions.Any(x => x.UpdateLevel == VersionInfo.enUpdateLevel.Critical);
      }

      return false;
    }

    public bool HasForcedUpdate()
    {
      var newerVersions = GetNewerVersions();
      if (newerVersions.Count > 0)
      {
        return newerVersions.Any(x => x.UpdateLevel == VersionInfo.enUpdateLevel.ForcedUpdate);
      }

      return false;
    }

    /// <summary>
    /// ForcedUpdate outranks Critical, which outranks Regular. The loop returns as soon as it sees
    /// a ForcedUpdate, and the result is Regular when nothing is newer.
    /// </summary>
    public VersionInfo.enUpdateLevel GetHighestUpdateLevel()
    {
      var result = VersionInfo.enUpdateLevel.Regular;
      foreach (var version in GetNewerVersions())
      {
        if (version.UpdateLevel == VersionInfo.enUpdateLevel.ForcedUpdate)
        {
          return VersionInfo.enUpdateLevel.ForcedUpdate;
        }
        if (version.UpdateLevel == VersionInfo.enUpdateLevel.Critical)
        {
          result = VersionInfo.enUpdateLevel.Critical;
        }
      }

      return result;
    }

    public List<VersionInfo> GetNewerVersions()
    {
      var index = GetStartIndexOfNewerVersions(ReferenceVersion);
      if (index > -1)
      {
        return Versions.Skip(index).ToList();
      }

      return new List<VersionInfo>();
    }

    private int GetStartIndexOfNewerVersions(VersionString currentVersion)
    {
      for (int i = 0; i < Versions.Count; i++)
      {
        if (Versions[i].Version > currentVersion)
        {
          return i;
        }
      }

      return -1;
    }

    public void Write(XElement element)
    {
      element.SetAttributeValue("Count", Versions.Count);

      foreach (var version in Versions)
      {
        XElement versionElement = new XElement("VersionInfo");
        version.Write(versionElement);
        element.Add(versionElement);
      }
    }

    public void Read(XElement element)
    {
      Versions.Clear();

      var versionElements = element.Elements("VersionInfo");
      foreach (var versionElement in versionElements)
      {
        VersionInfo info = new VersionInfo();
        info.Read(versionElement);
        Versions.Add(info);
      }

      // Sorting uses VersionInfo.CompareTo, so entries are ordered by version number only.
      Versions.Sort();
    }
  }
}
