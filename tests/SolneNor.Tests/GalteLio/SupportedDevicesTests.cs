/*
 * Tests parsing a plugin's supported-device text, a bracketed list of (vendor, product) pairs
 * separated by semicolons, into 16-bit number pairs, and that any malformed text gives an empty
 * list. A last test checks how DigitalOutPulse takes or refuses durations and unit factors against
 * a 20 µs step.
 */
using System;
using GalteLio.Parameter;
using GalteLio.PluginManagement;
using Xunit;

namespace SolneNor.Tests.GalteLio
{
    public class SupportedDevicesTests
    {
        [Fact]
        public void SupportedDeviceListOfAPluginIsRead()
        {
            // Spaces around the numbers are allowed, and hex digits may be upper or lower case.
            var devices = new SupportedPluginDevices().GetSupportedDevices("[(0x1E26,0xC547);( 0x0403 , 0xce12 );(7718,50504)]");

            // 0x1E26 = 7718, 0xC547 = 50503, 0x0403 = 1027, 0xCE12 = 52754; without 0x the numbers are decimal
            Assert.Equal(new[] { Tuple.Create((ushort)7718, (ushort)50503), Tuple.Create((ushort)1027, (ushort)52754), Tuple.Create((ushort)7718, (ushort)50504) },
                         devices);
        }

        [Theory]
        [InlineData("(0x1E26,0xC547)")]              // brackets missing
        [InlineData("[]")]
        [InlineData("[(0x1E26,0xC547);(1E26,C547)]")]  // hex digits without 0x
        [InlineData("[(0x1E26,0x1C547)]")]           // more than 16 bits
        [InlineData("[(0x1E26;0xC547)]")]
        public void MalformedListGivesNoDevices(string supportedDevices)
        {
            Assert.Empty(new SupportedPluginDevices().GetSupportedDevices(supportedDevices));
        }

        [Fact]
        public void DigitalOutPulseDurationsMustBeMultiplesOf20Microseconds()
        {
            var pulse = new DigitalOutPulse { UnitFactor = 1 };   // durations in µs

            pulse.DurationString = "30";
            Assert.Null(pulse.Duration);
            pulse.DurationString = "0";
            Assert.Null(pulse.Duration);
            pulse.DurationString = "60";
            Assert.Equal(60ul, pulse.Duration);
            pulse.DurationString = "50";
            // A refused value leaves the duration as it was: after 60, setting 50 still reads 60.
            Assert.Equal(60ul, pulse.Duration);

            // 30 ms = 30000 µs is a multiple of 20 µs; switching 30 back to µs is refused
            pulse.Duration = 30;
            pulse.UnitFactor = 1000;
            Assert.Equal(1000ul, pulse.UnitFactor);
            pulse.UnitFactor = 1;
            Assert.Equal(1000ul, pulse.UnitFactor);

            pulse.DurationString = "";
            Assert.Null(pulse.Duration);
        }
    }
}
