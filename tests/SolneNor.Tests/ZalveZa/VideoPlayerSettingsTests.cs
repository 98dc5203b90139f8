/*
 * Round-trips VideoPlayerSettings through its XML, wrapped in a Settings element and unwrapped
 * again, to check that the name and the window flag survive.
 */
using System.Xml.Linq;
using Xunit;
using ZalveZa;

namespace SolneNor.Tests.ZalveZa
{
    public class VideoPlayerSettingsTests
    {
        [Fact]
        public void SettingsComeBackFromTheInstrumentsSettingsNode()
        {
            var settings = new VideoPlayerSettings { UserDefinedName = "Video of cage 2", IsInstrumentWindowOpen = true };

            // InstrumentBase.GetXmlString puts the settings into a Settings node; VideoPlayer.SetSettingsFromXmlString reads its first child
            string settingsNode = new XElement("Settings", XElement.Parse(settings.GetXmlString())).ToString();
            // FirstNode is the settings element itself, so FromXmlString gets exactly what
            // GetXmlString wrote.
            var result = VideoPlayerSettings.FromXmlString(XElement.Parse(settingsNode).FirstNode.ToString(), out VideoPlayerSettings readBack);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal(("Video of cage 2", true), (readBack.UserDefinedName, readBack.IsInstrumentWindowOpen));
        }
    }
}
