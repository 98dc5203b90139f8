/*
 * Holds, for each software, the URL of its update information and of its website, loaded from or
 * saved to an XML document. Both readers parse the same layout: a SoftwareURLs element under the
 * root holds SoftwareURL entries, each with Name, UpdateInfo and Website children. Write produces
 * that same layout, so a written file can be read back.
 */
namespace Branelor.WebUpdate
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml;
  using System.Xml.Linq;

  public class SoftwareUrlFile
  {
    public class SoftwareUrls
    {
      public Uri UpdateInfo { get; set; }
      public Uri Website { get; set; }
    }

    public Dictionary<SoftwareName.enSoftwareName, SoftwareUrls> Urls { get; }

    public SoftwareUrlFile()
    {
      Urls = new Dictionary<SoftwareName.enSoftwareName, SoftwareUrls>();
    }

    public void ReadFromFile(string fileName)
    {
      // Clearing first means a read replaces the previous contents; if parsing fails partway, the
      // entries added so far remain.
      Urls.Clear();

      using (var reader = XmlReader.Create(fileName))
      {
        var root = XElement.Load(reader);
        var urls = root.Element("SoftwareURLs").Elements("SoftwareURL");

        foreach (var softwareUrlElement in urls)
        {
          // Names must match an enum member name, not a display name; entries with unknown names
          // are skipped silently.
          if (!Enum.TryParse(softwareUrlElement.Element("Name").Value, out SoftwareName.enSoftwareName softwareName))
          {
            continue;
          }

          // A missing UpdateInfo or Website element makes Element return null, and the Value
          // access then throws; an invalid address makes the Uri constructor throw.
          var updateInfo = softwareUrlElement.Element("UpdateInfo").Value;
          var website = softwareUrlElement.Element("Website").Value;

          var urlPair = new SoftwareUrls();
          urlPair.UpdateInfo = new Uri(updateInfo);
          urlPair.Website = new Uri(website);

          // A duplicate Name makes Dictionary.Add throw ArgumentException.
          Urls.Add(softwareName, urlPair);
        }
      }
    }

    public void ReadFromString(string fileContents)
    {
      // Same parsing as ReadFromFile, but from XML text held in memory.
      Urls.Clear();

      using (var stringReader = new StringReader(fileContents))
      {
        var root = XElement.Load(stringReader);
        var urls = root.Element("SoftwareURLs").Elements("SoftwareURL");

        foreach (var softwareUrlElement in urls)
        {
          if (!Enum.TryParse(softwareUrlElement.Element("Name").Value, out SoftwareName.enSoftwareName softwareName))
          {
            continue;
          }

          var updateInfo = softwareUrlElement.Element("UpdateInfo").Value;
          var website = softwareUrlElement.Element("Website").Value;

          var urlPair = new SoftwareUrls();
          urlPair.UpdateInfo = new Uri(updateInfo);
          urlPair.Website = new Uri(website);

          Urls.Add(softwareName, urlPair);
        }
      }
    }

    public void Write(string fileName)
    {
      var root = new XElement("BranelorSoftwareURLs");
      var doc = new XDocument(
          new XDeclaration("1.0", "UTF-8", "yes"),
          root);

      var urlsElement = new XElement("SoftwareURLs");
      // The readers ignore this Count attribute and the root element name.
      urlsElement.SetAttributeValue("Count", Urls.Count);

      foreach(var url in Urls)
      {
        var softwareUrlElement = new XElement("SoftwareURL");
        softwareUrlElement.Add(new XElement("Name", url.Key.ToString()));
        softwareUrlElement.Add(new XElement("UpdateInfo", url.Value.UpdateInfo.AbsoluteUri));
        softwareUrlElement.Add(new XElement("Website", url.Value.Website.AbsoluteUri));

        urlsElement.Add(softwareUrlElement);
      }

      root.Add(urlsElement);

      var settings = new XmlWriterSettings();
      settings.Indent = true;

      using (var writer = XmlWriter.Create(fileName, settings))
      {
        doc.WriteTo(writer);
        writer.Flush();
      }
    }
  }
}
