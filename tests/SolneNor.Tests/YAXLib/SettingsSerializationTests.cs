using System.Collections.Generic;
using Xunit;
using YAXLib;

namespace SolneNor.Tests.YAXLib
{
    public enum FilterKind
    {
        HighPass,
        BandPass
    }

    [YAXSerializeAs("FilterSettings")]
    public class FilterSettingsSample
    {
        [YAXAttributeForClass]
        public int Version { get; set; }

        [YAXSerializeAs("CutOff")]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        public decimal CutOffFrequency { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = FilterKind.BandPass)]
        public FilterKind Kind { get; set; }

        public List<int> Channels { get; set; }

        [YAXDictionary(EachPairName = "Gain", KeyName = "Channel", ValueName = "Value", SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<int, double> Gains { get; set; }

        [YAXDontSerialize]
        public string Cache { get; set; }
    }

    public class SettingsSerializationTests
    {
        [Fact]
        public void SettingsObjectRoundTripsThroughXml()
        {
            var settings = new FilterSettingsSample
            {
                Version = 2,
                CutOffFrequency = 200.5m,
                Kind = FilterKind.HighPass,
                Channels = new List<int> { 4, 7 },
                Gains = new Dictionary<int, double> { { 4, 1.5 }, { 7, 2 } },
                Cache = "not written"
            };
            var serializer = new YAXSerializer(typeof(FilterSettingsSample));

            string xml = serializer.Serialize(settings);
            var back = (FilterSettingsSample)serializer.Deserialize(xml);

            Assert.Contains("<FilterSettings Version=\"2\">", xml);
            Assert.Contains("<CutOff>200.5</CutOff>", xml);
            Assert.DoesNotContain("Cache", xml);
            Assert.Equal(200.5m, back.CutOffFrequency);
            Assert.Equal(FilterKind.HighPass, back.Kind);
            Assert.Equal(new[] { 4, 7 }, back.Channels);
            Assert.Equal(2.0, back.Gains[7]);
            Assert.Null(back.Cache);
        }

        [Fact]
        public void MissingElementsFollowTheirErrorPolicy()
        {
            var serializer = new YAXSerializer(typeof(FilterSettingsSample), YAXExceptionHandlingPolicies.ThrowErrorsOnly);

            var back = (FilterSettingsSample)serializer.Deserialize("<FilterSettings Version=\"1\"><CutOff>10</CutOff></FilterSettings>");
            Assert.Equal(FilterKind.BandPass, back.Kind);

            var missing = Assert.Throws<YAXElementMissingException>(() => serializer.Deserialize("<FilterSettings Version=\"1\"></FilterSettings>"));
            Assert.Contains("CutOff", missing.ElementName);
            Assert.Throws<YAXBadlyFormedXML>(() => serializer.Deserialize("<FilterSettings"));
        }
    }
}
