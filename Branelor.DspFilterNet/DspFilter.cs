using System;
using NWaves.Filters.Base;
using NWaves.Filters.Base64;
using NWaves.Filters.Fda;

namespace Branelor.DspFilterNet
{
    /// <summary>
    /// IIR filter for the samples of one channel. The filter is designed with NWaves and runs as a chain of
    /// second-order sections in double precision. It keeps its state from one call of <see cref="Process"/>
    /// to the next, so a signal filtered packet by packet gives the same samples as filtered at once.
    /// </summary>
    public class DspFilter
    {
        /// <summary>
        /// Quality factor of the notch filter: the notch is resonance frequency / 30 wide (about 1.7 Hz at 50 Hz).
        /// </summary>
        private const double NotchQuality = 30;

        private readonly FilterChain64 sections;

        /// <summary>
        /// Designs the filter.
        /// </summary>
        /// <param name="familyType">Filter family</param>
        /// <param name="filterType">Pass type, not used by the notch filter</param>
        /// <param name="order">Filter order (band filters have twice as many poles)</param>
        /// <param name="sampleRate">Sample rate of the signal in Hz</param>
        /// <param name="frequency">Cutoff frequency in Hz; centre frequency of band pass and band stop</param>
        /// <param name="bandwidth">Width in Hz of the band of band pass and band stop</param>
        /// <param name="resonanceFrequency">Frequency in Hz removed by the notch filter</param>
        /// <param name="rippleDb">Ripple in dB of the Chebyshev filters</param>
        public DspFilter(FamilyType familyType, FilterType filterType, int order, double sampleRate, double frequency, double bandwidth, double resonanceFrequency, double rippleDb)
        {
            var transferFunction = Design(familyType, filterType, order, sampleRate, frequency, bandwidth, resonanceFrequency, rippleDb);
            sections = new FilterChain64(DesignFilter.TfToSos(transferFunction));
        }

        /// <summary>
        /// Filters the next samples of the channel.
        /// </summary>
        /// <param name="samples">Samples following those of the previous call</param>
        /// <returns>The filtered samples, rounded</returns>
        public int[] Process(int[] samples)
        {
            var filtered = new int[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                filtered[i] = (int)Math.Round(sections.Process(samples[i]));
            }

            return filtered;
        }

        private static TransferFunction Design(FamilyType familyType, FilterType filterType, int order, double sampleRate, double frequency, double bandwidth, double resonanceFrequency, double rippleDb)
        {
            // NWaves takes frequencies relative to the sample rate
            double f = frequency / sampleRate;
            double fLow = (frequency - bandwidth / 2) / sampleRate;
            double fHigh = (frequency + bandwidth / 2) / sampleRate;

            switch (familyType)
            {
                case FamilyType.Notch:
                    return DesignFilter.IirNotch(resonanceFrequency / sampleRate, NotchQuality);

                case FamilyType.Bessel:
                    switch (filterType)
                    {
                        case FilterType.HighPass: return new NWaves.Filters.Bessel.HighPassFilter(f, order).Tf;
                        case FilterType.BandPass: return new NWaves.Filters.Bessel.BandPassFilter(fLow, fHigh, order).Tf;
                        case FilterType.BandStop: return new NWaves.Filters.Bessel.BandStopFilter(fLow, fHigh, order).Tf;
                        default: return new NWaves.Filters.Bessel.LowPassFilter(f, order).Tf;
                    }

                case FamilyType.ChebyshevI:
                    switch (filterType)
                    {
                        case FilterType.HighPass: return new NWaves.Filters.ChebyshevI.HighPassFilter(f, order, rippleDb).Tf;
                        case FilterType.BandPass: return new NWaves.Filters.ChebyshevI.BandPassFilter(fLow, fHigh, order, rippleDb).Tf;
                        case FilterType.BandStop: return new NWaves.Filters.ChebyshevI.BandStopFilter(fLow, fHigh, order, rippleDb).Tf;
                        default: return new NWaves.Filters.ChebyshevI.LowPassFilter(f, order, rippleDb).Tf;
                    }

                case FamilyType.ChebyshevII:
                    switch (filterType)
                    {
                        case FilterType.HighPass: return new NWaves.Filters.ChebyshevII.HighPassFilter(f, order, rippleDb).Tf;
                        case FilterType.BandPass: return new NWaves.Filters.ChebyshevII.BandPassFilter(fLow, fHigh, order, rippleDb).Tf;
                        case FilterType.BandStop: return new NWaves.Filters.ChebyshevII.BandStopFilter(fLow, fHigh, order, rippleDb).Tf;
                        default: return new NWaves.Filters.ChebyshevII.LowPassFilter(f, order, rippleDb).Tf;
                    }

                default:
                    switch (filterType)
                    {
                        case FilterType.HighPass: return new NWaves.Filters.Butterworth.HighPassFilter(f, order).Tf;
                        case FilterType.BandPass: return new NWaves.Filters.Butterworth.BandPassFilter(fLow, fHigh, order).Tf;
                        case FilterType.BandStop: return new NWaves.Filters.Butterworth.BandStopFilter(fLow, fHigh, order).Tf;
                        default: return new NWaves.Filters.Butterworth.LowPassFilter(f, order).Tf;
                    }
            }
        }
    }
}
