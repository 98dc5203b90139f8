/*
 * Tests CaldaNor.Convert, which parses strings of the form "value unit" into integers in a base
 * unit and formats them back with a fitting unit prefix. Malformed strings are rejected as well.
 * The alias keeps Convert from resolving to System.Convert.
 */
using System;
using Xunit;
using Convert = CaldaNor.Convert;

namespace SolneNor.Tests.CaldaNor
{
    public class ConvertTests
    {
        [Fact]
        public void UnitStringsConvertBothWays()
        {
            // Distances are in µm: 5 mm = 5000.
            Assert.Equal(5000, Convert.Distance("5 mm"));
            Assert.Equal("5 mm", Convert.Distance(5000));
            Assert.Equal("12 µm", Convert.Distance(12));

            Assert.Equal(10000, Convert.Frequency("10 kHz"));
            Assert.Equal("25 kHz", Convert.Frequency(25000));

            Assert.Equal(2000, Convert.Time("2 ms"));
            Assert.Equal("1 h", Convert.Time(3600000000L));
            // 90,000,000 µs is written as "90 s" rather than in minutes.
            Assert.Equal("90 s", Convert.Time(90000000L));

            // Voltages are in nV: 100 µV = 100,000.
            Assert.Equal(100000, Convert.Voltage("100 µV"));
            Assert.Equal("100 µV", Convert.Voltage(100000L));
            // With -6 the value 3000 is taken in µV, so it is written as 3 mV.
            Assert.Equal("3 mV", Convert.Voltage(3000L, -6));

            Assert.Equal(5000, Convert.Resistance("5 kOhm"));
            Assert.Equal("5 kOhm", Convert.Resistance(5000L));

            // Doses are in pM: 3 µM = 3,000,000.
            Assert.Equal(3000000, Convert.Dose("3 µM"));
            Assert.Equal("3 µM", Convert.Dose(3000000L));
        }

        [Fact]
        public void MalformedStringsAreRejected()
        {
            long time;
            // A value written with no space before its unit is refused. The Try forms return a
            // result rather than throwing, while the plain forms throw ArgumentException.
            Assert.False(Convert.TryConvertTime("5ms", out time).IsOK());

            long voltage;
            var result = Convert.TryConvertVoltage("5 xV", out voltage);
            Assert.False(result.IsOK());
            Assert.Contains("incorrect unit", result.Message);

            Assert.Throws<ArgumentException>(() => Convert.Distance("abc"));
            Assert.Throws<ArgumentException>(() => Convert.Frequency(2000000));
        }
    }
}
