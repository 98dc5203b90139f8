using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using global::BetaScreen;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 8: in demo mode (BetaScreenInstrumentBase.LoadUI in simulation mode, HandleDataGeneratorData) the data
    /// generator sends noise with bursts of spikes in real time; the analysis detects them. The generator's
    /// times are shortened here so that its first burst comes by about 1.3 s (earlier if it picks one at random)
    /// and lasts well under a second; its dead time allows no second one.
    /// </summary>
    public class DemoDataTests
    {
        [Fact]
        public void TheAnalysisDetectsTheBurstsOfTheGeneratedData()
        {
            var generator = new DataGenerator
            {
                NumberOfHeadstages = 1,
                NumberOfElectrodesPerHeadstage = 1,
                SpikesPerBurst = 10,
                SpikeDuration = 5000,
                InterSpikeIntervalStartBurst = 60000,
                InterSpikeIntervalEndBurst = 80000,
                BurstDeadTime = 59000000, // the first burst is due after 60 s - 59 s
            };
            var packets = new List<RawDataPacket<int>>();
            // The handler may add packets while the waiting loop reads the list, so both sides
            // lock it.
            generator.EvtData += e => { lock (packets) packets.Add(e.DataPacket); };

            generator.Start();
            var watch = Stopwatch.StartNew();
            // The generator runs in real time. This waits up to 8 s for packets reaching 3 s
            // (3000000 µs) and polls every 50 ms.
            while (watch.ElapsedMilliseconds < 8000)
            {
                lock (packets)
                {
                    if (packets.Count > 0 && packets.Last().To >= 3000000)
                    {
                        break;
                    }
                }

                Thread.Sleep(50);
            }

            // Stopping here means no packet arrives while the analysis below reads the list.
            generator.Stop();

            var settings = new PropertyAnalysis(0);
            // The rules are shortened to suit the generator's timing. Its spikes come 60 to 80 ms
            // apart, under the 200 ms start and end intervals. Ten of them span 9 * 60 to 9 * 80
            // ms, that is 0.54 to 0.72 s, which is at least the 0.3 s minimum duration.
            settings.BurstAnalyzer.MinBurstDuration = 300000;
            settings.BurstAnalyzer.MaxStartInterSpikeInterval = 200000;
            settings.BurstAnalyzer.MaxEndInterSpikeInterval = 200000;
            settings.BurstAnalyzer.MaxMergeInterval = 300000;
            var analyzer = new Analyzer(settings);
            var info = new InfoStreamAnalog();
            // Channel 0 is the generator's single electrode. Its Tick and ConversionFactor are
            // handed over so the analysis reads the data on the generator's own scale.
            info.Entities.Add(new InfoChannel { ID = 0, Tick = generator.Tick, ConversionFactor = generator.ConversionFactor });
            analyzer.SetInputStreamInfo(info);
            analyzer.AddChannel(0);
            var spikes = new List<Spike>();
            var bursts = new List<Burst>();
            analyzer.EvtNewSpikes += e => spikes.AddRange(e.NewSpikes);
            analyzer.EvtNewBursts += e => bursts.AddRange(e.Bursts);

            analyzer.StartAnalysis();
            lock (packets)
            {
                // This fails here, rather than later, when the wait loop timed out before 3 s of
                // data arrived.
                Assert.True(packets.Last().To >= 3000000, "the generator sent 3 s of data");
                foreach (var packet in packets.OrderBy(p => p.From)) // the generator's timer may overlap itself
                {
                    analyzer.AddData(packet);
                }
            }

            analyzer.Finish();

            Assert.True(spikes.Count >= 5, "spikes detected: " + spikes.Count);
            Burst burst = Assert.Single(bursts);
            Assert.True(burst.NumberOfSpikes >= 5, "spikes in the burst: " + burst.NumberOfSpikes);
            // The first burst is due by about 1.3 s, so it must start within the first 2 s.
            Assert.InRange(burst.From, 0, 2000000);
        }
    }
}
