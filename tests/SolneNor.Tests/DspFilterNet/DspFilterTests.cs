/*
 * Checks the Butterworth and notch filters of DspFilter on a signal that mixes a 50 Hz and a 2 kHz
 * sine, by measuring the amplitude of each tone in the filtered output. Mix builds the input,
 * Butterworth builds order-4 filters at 25 kHz, and AmplitudeAt measures one tone over the last
 * second only, so the first two seconds of output are never measured. One test also feeds the
 * signal in two packets to show that the filter carries its state from one Process call to the
 * next.
 */
using System;
using System.Linq;
using Branelor.DspFilterNet;
using Xunit;

namespace SolneNor.Tests.DspFilterNet
{
    public class DspFilterTests
    {
        private const double SampleRate = 25000;
        private const double Amplitude = 10000;

        // 50 Hz + 2 kHz, both of amplitude 10000, for the given seconds
        private static int[] Mix(double seconds)
        {
            // For 3 seconds this gives (int)(3 * 25000) = 75000 samples, each rounded to the int
            // that Process takes.
            return Enumerable.Range(0, (int)(seconds * SampleRate))
                .Select(i => (int)Math.Round(Amplitude * Math.Sin(2 * Math.PI * 50 * i / SampleRate) + Amplitude * Math.Sin(2 * Math.PI * 2000 * i / SampleRate)))
                .ToArray();
        }

        // amplitude of the given frequency in the last second of the signal (a whole number of periods of both
        // frequencies), by correlating with sine and cosine
        private static double AmplitudeAt(int[] signal, double frequency)
        {
            int n = (int)SampleRate;
            double re = 0, im = 0;
            for (int i = signal.Length - n; i < signal.Length; i++)
            {
                re += signal[i] * Math.Cos(2 * Math.PI * frequency * i / SampleRate);
                im += signal[i] * Math.Sin(2 * Math.PI * frequency * i / SampleRate);
            }

            // Over a whole number of periods the sine sum of a tone with amplitude A equals A·n/2,
            // so 2·|sum|/n returns A; with n = 25000, 50 Hz fits 50 periods and 2 kHz fits 2000.
            return 2 * Math.Sqrt(re * re + im * im) / n;
        }

        // gain of a digital Butterworth high pass of order 4 (bilinear transform): r^4 / sqrt(1 + r^8),
        // r = tan(pi f / fs) / tan(pi fc / fs)
        private static double ButterworthHighPassGain(double frequency, double cutoff)
        {
            // Example for f = 50 and fc = 200: r = tan(0.006283) / tan(0.025133) ≈ 0.25, r^4 ≈
            // 0.0039, and the gain is about 0.0039, which is 39 on an amplitude of 10000.
            double r = Math.Tan(Math.PI * frequency / SampleRate) / Math.Tan(Math.PI * cutoff / SampleRate);
            return Math.Pow(r, 4) / Math.Sqrt(1 + Math.Pow(r, 8));
        }

        private static DspFilter Butterworth(FilterType filterType, double frequency, double bandwidth = 10)
        {
            // The bandwidth only matters for the band filters; the trailing 50 and 0.5 are the
            // same for every filter built here.
            return new DspFilter(FamilyType.Butterworth, filterType, 4, SampleRate, frequency, bandwidth, 50, 0.5);
        }

        [Fact]
        public void LowPassHighPassAndNotchSeparate50HzAnd2kHzAndTwoPacketsEqualOne()
        {
            var mix = Mix(3);

            var lowPassed = Butterworth(FilterType.LowPass, 200).Process(mix);
            // The pass band tone may differ from 10000 by up to 5 percent.
            Assert.Equal(Amplitude, AmplitudeAt(lowPassed, 50), 0.05 * Amplitude);
            Assert.True(AmplitudeAt(lowPassed, 2000) <= Amplitude / 100);   // at least 40 dB down

            var highPassed = Butterworth(FilterType.HighPass, 200).Process(mix);
            Assert.Equal(Amplitude, AmplitudeAt(highPassed, 2000), 0.05 * Amplitude);
            Assert.True(AmplitudeAt(highPassed, 50) <= Amplitude / 100);
            // and as the Butterworth formula says (about 39)
            Assert.Equal(Amplitude * ButterworthHighPassGain(50, 200), AmplitudeAt(highPassed, 50), 2.0);

            // The asserts require 50 Hz to be removed and 2 kHz kept, even though 200 is passed as
            // the frequency and LowPass as the type.
            var notched = new DspFilter(FamilyType.Notch, FilterType.LowPass, 2, SampleRate, 200, 10, 50, 0.5).Process(mix);
            Assert.True(AmplitudeAt(notched, 50) <= Amplitude / 100);
            Assert.Equal(Amplitude, AmplitudeAt(notched, 2000), 0.05 * Amplitude);

            var filter = Butterworth(FilterType.LowPass, 200);
            // Splitting at sample 12345 must give exactly the same ints as one call over the whole
            // signal, which holds only if Process keeps the filter state between calls.
            var inPackets = filter.Process(mix.Take(12345).ToArray()).Concat(filter.Process(mix.Skip(12345).ToArray()));
            Assert.Equal(lowPassed, inPackets);
        }

        [Fact]
        public void BandFiltersAreCentredOnTheFrequencyWithTheBandwidth()
        {
            var mix = Mix(3);

            // 1800 .. 2200 Hz
            var bandPassed = Butterworth(FilterType.BandPass, 2000, 400).Process(mix);
            Assert.Equal(Amplitude, AmplitudeAt(bandPassed, 2000), 0.05 * Amplitude);
            Assert.True(AmplitudeAt(bandPassed, 50) <= Amplitude / 100);

            // 1900 .. 2100 Hz
            var bandStopped = Butterworth(FilterType.BandStop, 2000, 200).Process(mix);
            Assert.True(AmplitudeAt(bandStopped, 2000) <= Amplitude / 100);
            Assert.Equal(Amplitude, AmplitudeAt(bandStopped, 50), 0.05 * Amplitude);
        }
    }
}
