/*
 * Tests StringToDoubleRangeTypeConverter, which reads "lower, upper" text into a DoubleRange and
 * refuses other input.
 */
using System;
using System.Globalization;
using global::WelraTra.Plots.Numerics;
using global::WelraTra.WpfHelper;
using Xunit;

namespace SolneNor.Tests.WelraTra
{
    /// <summary>
    /// Job 5: an axis range written in XAML as text, "lower, upper", becomes a DoubleRange.
    /// </summary>
    public class RangeConverterTests
    {
        [Fact]
        public void TextWithTwoNumbersBecomesARange()
        {
            // de-DE writes decimals with a comma, yet 3.2 comes back, so the dot is read as the
            // decimal point here.
            var range = (DoubleRange)new StringToDoubleRangeTypeConverter().ConvertFrom(null, CultureInfo.GetCultureInfo("de-DE"), "3.2, 10.2");

            Assert.Equal(3.2, range.LowerBound);
            Assert.Equal(10.2, range.UpperBound);
            // Difference is 10.2 - 3.2 = 7.0, compared to 12 places because the binary subtraction
            // is not exact.
            Assert.Equal(7.0, range.Difference, 12);
        }

        [Fact]
        public void TextWithoutTheCommaOrNoTextIsRefused()
        {
            var converter = new StringToDoubleRangeTypeConverter();

            Assert.Throws<FormatException>(() => converter.ConvertFrom(null, CultureInfo.InvariantCulture, "3.2 10.2"));
            // A number that is not text throws, whereas null gives null.
            Assert.Throws<FormatException>(() => converter.ConvertFrom(null, CultureInfo.InvariantCulture, 3.2));
            Assert.Null(converter.ConvertFrom(null, CultureInfo.InvariantCulture, null));
        }
    }
}
