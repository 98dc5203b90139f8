using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Branelor.DataStream;

namespace SolneNor.Tests.WelraTra
{
    /// <summary>
    /// Data packets of channels 1 and 2 sampled at 1 kHz (one sample per 1000 µs ticks) and a bounded wait for
    /// the resamplers that work on a background task.
    /// </summary>
    internal static class Packets
    {
        /// <summary>
        /// At 1000 samples per second, sample i lies at tick i * 1000 µs.
        /// </summary>
        public const decimal SampleRate = 1000m;

        /// <summary>
        /// Samples <paramref name="first"/> .. <paramref name="first"/> + <paramref name="count"/> - 1 of the test signal, from tick first * 1000:
        /// channel 1 is 0 but for 100 + k at sample 10k + 3 and -100 - k at sample 10k + 7; channel 2 is the ramp i.
        /// </summary>
        public static RawDataPacket<int> Signal(int first, int count)
        {
            var channel1 = new int[count];
            var channel2 = new int[count];
            for (int n = 0; n < count; n++)
            {
                int i = first + n;
                // Each block of ten samples has one high and one low value, so its min/max is
                // exactly ±(100 + k). For example, samples 10..19 hold 101 at sample 13 and -101
                // at sample 17.
                channel1[n] = i % 10 == 3 ? 100 + i / 10 : i % 10 == 7 ? -100 - i / 10 : 0;
                channel2[n] = i;
            }
            // The 1000L makes the product long, so large sample numbers do not overflow int. The
            // packet ends at the tick of the sample after its last one.
            long from = first * 1000L;
            return new RawDataPacket<int>(from, from + count * 1000L, new Dictionary<int, DataChunk<int>>
            {
                { 1, new DataChunk<int>(1, from, false, channel1) },
                { 2, new DataChunk<int>(2, from, false, channel2) }
            });
        }

        /// <summary>
        /// Polls <paramref name="condition"/> for at most 10 s.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Giving up after 10 s makes a test fail instead of hanging when the background
                // task never delivers.
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }
                Thread.Sleep(5);
            }
            return true;
        }
    }
}
