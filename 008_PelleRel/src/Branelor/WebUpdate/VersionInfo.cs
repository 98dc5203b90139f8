/*
 * Describes one published version: its number, update level, release notes, optional message and
 * optional setup file address, and reads and writes them as XML. CompareTo orders entries by
 * version number so that lists of them can be sorted.
 */
namespace Branelor.WebUpdate
{
  using System;
  using System.Xml.Linq;

  public class VersionInfo : IComparable
  {
    public enum enUpdateLevel { Regular, Critical, ForcedUpdate };

    public VersionString Version { get; set; }
    public string ReleaseNotes { get; set; }
    public string CustomMessage { get; set; }
    public enUpdateLevel UpdateLevel { get; set; }
    public Uri SetupFile { get; set; }

    public void Write(XElement element)
    {
      element.Add(new XElement("Version", Version.ToString()));
      element.Add(new XElement("UpdateLevel", UpdateLevel.ToString()));
      XElement releaseNotesElement = new XElement("ReleaseNotes");
      // ReleaseNotes must be non-null here. A CDATA section cannot contain "]]>", so that sequence
      // is broken with a space and reads back altered.
      releaseNotesElement.Add(new XCData(ReleaseNotes.Replace("]]>", "]] >")));
      element.Add(releaseNotesElement);
      if (!string.IsNullOrEmpty(CustomMessage))
      {
        element.Add(new XElement("CustomMessage", CustomMessage));
      }
      if (SetupFile != null)
      {
        element.Add(new XElement("SetupFile", SetupFile.AbsoluteUri));
      }
    }

    /// <summary>
    /// Each child element is optional, and a missing one leaves its property unchanged. UpdateLevel
    /// must be an exact enum member name, or Enum.Parse throws.
    /// </summary>
    public void Read(XElement element)
    {
      var versionElement = element.Element("Version");
      if (versionElement != null)
      {
        Version = VersionString.Parse(versionElement.Value);
      }

      versionElement = element.Element("UpdateLevel");
      if (versionElement != null)
      {
        UpdateLevel = (enUpdateLevel)Enum.Parse(typeof(enUpdateLevel), versionElement.Value);
      }

      versionElement = element.Element("ReleaseNotes");
      if (versionElement != null)
      {
        ReleaseNotes = ReadFromCData(versionElement);
      }

      versionElement = element.Element("CustomMessage");
      if (versionElement != null)
      {
        CustomMessage = versionElement.Value;
      }

      versionElement = element.Element("SetupFile");
      if (versionElement != null)
      {
        SetupFile = new Uri(versionElement.Value);
      }
    }

    /// <summary>
    /// Returns "" for an empty element, and null when the first child is not a CDATA section, such
    /// as plain text.
    /// </summary>
    private string ReadFromCData(XElement element)
    {
      if (element.FirstNode != null)
      {
        return (element.FirstNode as XCData)?.Value;
      }

      return "";
    }

    /// <summary>
    /// A null argument sorts before this entry; an argument of any other type throws
    /// ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj == null)
      {
        return 1;
      }

      VersionInfo otherVersion = obj as VersionInfo;
      if (otherVersion != null)
      {
        return Version.CompareTo(otherVersion.Version);
      }
      else
      {
        throw new ArgumentException("Object is not a VersionInfo");
      }
    }
  }
}
