using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using CommonInstruments.CommonFilterInstrument;
using LorreNia.BranelorFilterInstrument;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 4: filter a packet channel by channel (the filter bank behind FilterInstrumentBase.GetFilteredData) and keep
    /// the cut-off below half the sample rate (FilterSettings).
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// 10 kHz is one sample per 100 µs, hence the factor 100 on the packet times.
        /// </summary>
        private const double SampleRate = 10000;

        private static int[] Mix(int from, int count)
        {
            // 10 Hz and 1 kHz, 1000 steps each
            return Enumerable.Range(from, count).Select(i => (int)Math.Round(1000 * Math.Sin(2 * Math.PI * 10 * i / SampleRate) + 1000 * Math.Sin(2 * Math.PI * 1000 * i / SampleRate))).ToArray();
        }

        private static RawDataPacket<int> Packet(int from, int count)
        {
            // Sample i lies at i * 100 µs, so a packet of count samples covers count * 100 µs.
            return new RawDataPacket<int>(from * 100L, (from + count) * 100L, new Dictionary<int, DataChunk<int>>
            {
                { 1, new DataChunk<int>(1, from * 100L, false, Mix(from, count)) },
                { 2, new DataChunk<int>(2, from * 100L, false, Mix(from, count)) },
            });
        }

        private static double Rms(IEnumerable<int> samples)
        {
            // A sine of amplitude 1000 has an rms of about 707.
            return Math.Sqrt(samples.Select(s => (double)s * s).Average());
        }

        private static int MaxStep(int[] samples)
        {
            // Largest change between two neighbouring samples.
            return samples.Zip(samples.Skip(1), (a, b) => Math.Abs(b - a)).Max();
        }

        [Fact]
        public void FiltersEachChannelWithTheParameterOfItsArrayAcrossPackets()
        {
            var lowPass = new FilterParameter { FilterFamilyType = FamilyType.Butterworth, FilterPassType = FilterType.LowPass, Order = 4, Frequency = 100 };
            var highPass = new FilterParameter { FilterFamilyType = FamilyType.Butterworth, FilterPassType = FilterType.HighPass, Order = 4, Frequency = 300 };
            var bank = new DspFilterBank();
            // The low pass applies to every channel, except channel 2, which gets the high pass.
            bank.Set(lowPass, new Dictionary<int, FilterParameter> { { 2, highPass } }, (decimal)SampleRate);

            // Each packet is 5000 samples, that is 0.5 s. The second covers 500 000..1 000 000 µs.
            RawDataPacket<int> first = bank.Process(Packet(0, 5000));
            RawDataPacket<int> second = bank.Process(Packet(5000, 5000));

            Assert.Equal((500_000L, 1_000_000L), (second.From, second.To));
            // after the settling: channel 1 keeps the 10 Hz wave, channel 2 the 1 kHz wave (each rms ~707, both ~1000)
            int[] lowPassed = second.Data[1].Data;
            int[] highPassed = second.Data[2].Data;
            Assert.InRange(Rms(lowPassed), 650, 760);
            Assert.InRange(Rms(highPassed), 650, 760);
            // the 10 Hz wave moves at most ~6 steps per sample, the 1 kHz wave up to ~630
            Assert.InRange(MaxStep(lowPassed), 0, 50);
            Assert.InRange(MaxStep(highPassed), 300, 700);

            // the filters keep their state from packet to packet: two packets give the samples of one
            var once = new DspFilterBank();
            once.Set(lowPass, null, (decimal)SampleRate);
            // Equality must be exact sample for sample, so filter state lost between packets shows
            // up here.
            Assert.Equal(first.Data[1].Data.Concat(second.Data[1].Data), once.Process(Packet(0, 10000)).Data[1].Data);
        }

        [Fact]
        public void BeforeTheFirstPacketThereIsNothingToFilter()
        {
            // a filter setting changed, or a recording connected, before any data: the filter recalculates the packet it last kept
            var bank = new DspFilterBank();
            bank.Set(new FilterParameter { FilterFamilyType = FamilyType.Butterworth, FilterPassType = FilterType.LowPass, Order = 4, Frequency = 100 }, null, (decimal)SampleRate);

            // A null packet gives null back rather than throwing.
            Assert.Null(bank.Process(null));
        }

        [Fact]
        public void NewSampleRateMovesCutOffsAboveHalfTheSampleRateBelowIt()
        {
            var settings = new FilterSettings();
            settings.FilterParameters = new Dictionary<string, FilterParameter>
            {
                { "A", new FilterParameter { FilterPassType = FilterType.LowPass, Frequency = 3000 } },
                { "B", new FilterParameter { FilterPassType = FilterType.HighPass, Frequency = 200 } },
                { "C", new FilterParameter { FilterPassType = FilterType.BandPass, Frequency = 2200, Bandwidth = 800 } }, // upper edge 2600 Hz
            };
            var band = new FilterBandVM("1000 - 1500 Hz", 1000, 1500);

            // At 5000 Hz, half the sample rate is 2500 Hz. The low pass at 3000 Hz lands on 2000
            // Hz, and the high pass at 200 Hz stays. The band pass reaches above 2500 Hz, so it
            // takes the band's centre and width.
            settings.AdjustFilterParametersToNewSampleFrequency(5000, 2000, 1000, band);

            Assert.Equal(2000, settings.FilterParameters["A"].Frequency);
            Assert.Equal(200, settings.FilterParameters["B"].Frequency);
            Assert.Equal((band.CentralFrequency, band.Bandwidth), (settings.FilterParameters["C"].Frequency, settings.FilterParameters["C"].Bandwidth));
        }
    }
}
