/*
 * Checks that VersionString parses up to four parts and orders them numerically, and that TryParse
 * and Parse report the same reason on bad input. It also checks that SoftwareUrlFile writes
 * product names the way the server file does and reads them back, and that SoftwareName maps enum
 * values and display names both ways.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.WebUpdate;
using CaldaNor;
using Xunit;
using static Branelor.WebUpdate.SoftwareName;

namespace SolneNor.Tests.WebUpdate
{
    /// <summary>
    /// Version strings, the software path file and the software names.
    /// </summary>
    public class VersionAndNameTests
    {
        [Fact]
        public void VersionStringsParseAndCompareNumerically()
        {
            // Missing parts are filled with 0, so ToString always prints four parts.
            Assert.Equal("1.2.0.0", VersionString.Parse("1.2").ToString());
            Assert.Equal("3.0.0.0", VersionString.Parse("3").ToString());
            var rc = VersionString.Parse("1.2.3.rc1");
            // The first three parts are numbers, while the fourth, Build, is kept as the text
            // "rc1".
            Assert.Equal((1, 2, 3, "rc1"), (rc.Major, rc.Minor, rc.Maintenance, rc.Build));

            // numbers compare as numbers (10 > 9), missing parts are 0, the build ignores case
            Assert.True(VersionString.Parse("1.10.0") > VersionString.Parse("1.9.9"));
            // Major is compared first, so 2 beats 1 whatever the later parts are.
            Assert.True(VersionString.Parse("2") > VersionString.Parse("1.99.99"));
            Assert.True(VersionString.Parse("1.2") == VersionString.Parse("1.2.0.0"));
            Assert.True(VersionString.Parse("1.2.3.ABC").Equals(VersionString.Parse("1.2.3.abc")));
            // The build part is compared as text, so "a" comes before "b".
            Assert.True(VersionString.Parse("1.2.3.a") < VersionString.Parse("1.2.3.b"));
            Assert.True(VersionString.Parse("1.0") <= VersionString.Parse("1.0.0"));
            Assert.True(VersionString.Parse("1.0.1") != VersionString.Parse("1.0"));
            // Comparing with null through == gives false instead of throwing.
            Assert.False(VersionString.Parse("1.0") == null);

            // OrderBy uses VersionString's own ordering; a plain string sort would put "1.10"
            // before "1.9".
            var sorted = new[] { "1.10", "0.9.1", "1.2.0.0", "1.9" }.Select(VersionString.Parse).OrderBy(v => v).Select(v => v.ToString());
            Assert.Equal(new[] { "0.9.1.0", "1.2.0.0", "1.9.0.0", "1.10.0.0" }, sorted);
        }

        [Theory]
        [InlineData("1.2.3.4.5", "has to have format")]
        [InlineData("", "major")]
        [InlineData("a.1", "major")]
        [InlineData("1.-2", "minor")]
        [InlineData("1.2.x", "maintenance")]
        public void BadVersionStringsFailWithTheReason(string text, string reason)
        {
            // Five parts are too many. The empty string and "a" fail at the major part, "-2" fails
            // at minor and "x" at maintenance. In every case the out value is null.
            ResultTuple result = VersionString.TryParse(text, out VersionString version);

            Assert.False(result.IsOK());
            Assert.Null(version);
            Assert.Contains(reason, result.Message);
            var thrown = Assert.Throws<ArgumentException>(() => VersionString.Parse(text));
            Assert.Equal(result.Message, thrown.Message);
        }

        [Fact]
        public void SoftwareUrlFileWritesTheProductNamesAndReadsThemBack()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "SoftwareInfo_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var file = new SoftwareUrlFile();
                // Urls is keyed by the enum value, so each product can appear only once.
                file.Urls.Add(enSoftwareName.BSA, new SoftwareUrlFile.SoftwareUrls { UpdateInfo = new Uri("http://127.0.0.1/bsa.xml"), Website = new Uri("http://127.0.0.1/bsa") });
                file.Urls.Add(enSoftwareName.Analyzer, new SoftwareUrlFile.SoftwareUrls { UpdateInfo = new Uri("http://127.0.0.1/analyzer.xml"), Website = new Uri("http://127.0.0.1/analyzer") });
                file.Write(fileName);

                // the analyzer's names are aliases: the file names the products as the server file does
                var doc = XDocument.Load(fileName);
                var urls = doc.Root.Element("SoftwareURLs");
                Assert.Equal("BranelorSoftwareURLs", doc.Root.Name.LocalName);
                Assert.Equal("2", urls.Attribute("Count").Value);
                // BSA and Analyzer are written as BetaScreenAnalyzer and SolneNorAnalyzer. The
                // names are sorted before comparing, so the order in the file does not matter.
                Assert.Equal(new[] { "BetaScreenAnalyzer", "SolneNorAnalyzer" }, urls.Elements("SoftwareURL").Select(e => e.Element("Name").Value).OrderBy(n => n));

                // a product this version does not know is skipped
                var unknown = new XElement("SoftwareURL", new XElement("Name", "FutureProduct"), new XElement("UpdateInfo", "http://127.0.0.1/f.xml"), new XElement("Website", "http://127.0.0.1/f"));
                urls.Add(unknown);
                doc.Save(fileName);

                var read = new SoftwareUrlFile();
                read.ReadFromFile(fileName);

                // The count of 2 shows that the FutureProduct entry was dropped without an error.
                Assert.Equal(2, read.Urls.Count);
                // The entry written under BSA is found under BetaScreenAnalyzer, so the two enum
                // values reach the same entry.
                Assert.Equal(new Uri("http://127.0.0.1/bsa.xml"), read.Urls[enSoftwareName.BetaScreenAnalyzer].UpdateInfo);
                Assert.Equal(new Uri("http://127.0.0.1/analyzer"), read.Urls[enSoftwareName.SolneNorAnalyzer].Website);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void SoftwareNamesMapBothWaysAndTheAnalyzerNamesAreTheSameProducts()
        {
            Assert.Equal("Beta-Screen Analyzer", Get(enSoftwareName.BSA));
            Assert.Equal("SolneNor Analyzer", Get(enSoftwareName.Analyzer));
            Assert.Equal("Cardio2D+", Get(enSoftwareName.Cardio2DPlus));

            Assert.Equal(enSoftwareName.Cardio2DPlus, Parse("Cardio2D+"));
            Assert.Equal(enSoftwareName.BSA, Parse("Beta-Screen Analyzer"));
            // "Analyzer" parses to SolneNorAnalyzer, the same product the analyzer's update check
            // asks for.
            Assert.Equal(enSoftwareName.SolneNorAnalyzer, Parse("Analyzer"));
            Assert.Equal(enSoftwareName.W2100Config, Parse("W2100Config"));

            var thrown = Assert.Throws<ArgumentException>(() => Parse("Spreadsheet"));
            // An unknown name throws an ArgumentException whose message repeats the name.
            Assert.Equal("Spreadsheet is not the name of a software", thrown.Message);
        }
    }
}
