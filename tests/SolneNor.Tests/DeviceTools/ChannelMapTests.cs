/*
 * Checks how AdcChannelGroups deals out consecutive hardware IDs to its channel groups and enables
 * channels. It also checks how PhysicalUnitInfoHandler derives a conversion factor from
 * resolution, range and gain, and carries fractional settings through XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Branelor.DeviceTools;
using Xunit;

namespace SolneNor.Tests.DeviceTools
{
    public class ChannelMapTests
    {
        [Fact]
        public void HardwareIdsFollowTheOrderOfTheAdcChannelGroups()
        {
            var groups = new AdcChannelGroups();

            // 64 analog channels of which 4 are interface channels, then 1 .. 9 channels of the other groups
            groups.SetHwChannelIDs(64, 4, 1, 2, 3, 4, 5, 6, 7, 8, 9);

            Assert.Equal(109, groups.TotalNumberOfChannels);
            Assert.Equal(Enumerable.Range(0, 60), groups.ElectrodeChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(60, 4), groups.AnalogChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(new[] { 64 }, groups.DigitalChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(65, 2), groups.FeedbackChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(67, 3), groups.StgChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(70, 4), groups.ScuStgChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(74, 5), groups.QualityChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(79, 6), groups.GyroChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(85, 7), groups.AccChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(92, 8), groups.OptoStimChannelGroup.GetAvailableHardwareIDs());
            Assert.Equal(Enumerable.Range(100, 9), groups.TbsiQualityChannelGroup.GetAvailableHardwareIDs());

            groups.ElectrodeChannelGroup.EnableChannel(5, false);
            Assert.False(groups.ElectrodeChannelGroup.IsChannelEnabled(5));
            Assert.True(groups.ElectrodeChannelGroup.IsChannelEnabled(6));
            // ID 60 belongs to the analog group, so the electrode group reports it as not enabled.
            Assert.False(groups.ElectrodeChannelGroup.IsChannelEnabled(60));
        }

        [Fact]
        public void ConversionFactorIsRangeOverGainAndResolution()
        {
            // Unit V with exponent -12 puts the factor in picovolts per digit.
            var handler = new PhysicalUnitInfoHandler { Unit = "V", Exponent = -12 };

            handler.SetConversionFactor(16, 4096, 1024m);

            // 2 * 4096 mV = 8.192e12 pV, / gain 1024, / 2^16 digits = 122070.3125 pV per digit
            Assert.Equal(122070.3125m, handler.GetConversionFactor());
            // 1220703125 * 10^(-4 - 12) V
            Assert.Equal(Tuple.Create(1220703125L, -16, "V"), handler.ConversionFactors.GetConversionFactorAsLongIntegralWithExp());
        }

        [Fact]
        public void HandlerWithFractionalRateAndGainRoundTripsThroughXml()
        {
            var handler = new PhysicalUnitInfoHandler
            {
                SampleRate = 12.5m,
                UserDefinedGain = 2.5m,
                AdcZero = 32768,
                NumberOfAdcBits = 16,
                VoltageRangeMinimumInMicroVolt = -4096000,
                VoltageRangeMaximumInMicroVolt = 4096000,
                RangeMinimum = -4096,
                RangeMaximum = 4096,
                Unit = "V",
                Exponent = -12
            };
            // The factor is derived before writing, so the read handler can be checked against the
            // same 122070.3125 value.
            handler.SetConversionFactor(16, 4096, 1024m);
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                handler.Write(writer);
            }

            var read = new PhysicalUnitInfoHandler();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // Read expects the reader to be positioned on the handler's element, so the XML
                // declaration is skipped first.
                reader.MoveToContent();
                read.Read(reader);
            }

            // The decimal fields 12.5 and 2.5 must come back exactly, not rounded to integers.
            Assert.Equal((12.5m, 2.5m, 32768, 16), (read.SampleRate, read.UserDefinedGain, read.AdcZero, read.NumberOfAdcBits));
            Assert.Equal((-4096000m, 4096000m, -4096m, 4096m),
                (read.VoltageRangeMinimumInMicroVolt, read.VoltageRangeMaximumInMicroVolt, read.RangeMinimum, read.RangeMaximum));
            Assert.Equal((122070.3125m, "V", -12), (read.GetConversionFactor(), read.Unit, read.Exponent));
        }
    }
}
