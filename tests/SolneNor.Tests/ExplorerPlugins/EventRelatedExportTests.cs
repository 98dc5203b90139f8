using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.RawDataFileIO;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.ValreMex;
using NorneMex.Core.Streams;
using SolneNor.Tests.DataInterface;
using Xunit;

namespace SolneNor.Tests.ExplorerPlugins
{
    /// <summary>
    /// Job 3: the Raw Data Explorer's event related export (EventRelatedExport.Export, as RawDataExplorer.Export calls it
    /// with the file name the export dialog asked for) on a recording written with 020's Writer (SettingsRecording:
    /// electrodes 3, 4, 5 at 10 kHz, sample value 100 * channel + time / 100 µs, 5000 µs).
    /// </summary>
    public class EventRelatedExportTests : IDisposable
    {
        private readonly SettingsRecording recording = new SettingsRecording();
        private readonly Reader reader = new Reader();
        private readonly SampledDataStreamSettings settings;

        public EventRelatedExportTests()
        {
            // These are the settings of the recording's first stream, with electrodes 3, 4 and 5.
            settings = (SampledDataStreamSettings)SettingsRecording.Settings(SettingsRecording.Mea60(), selectedChannels: new[] { 3, 4, 5 }).AllSettings[0];
            reader.FileOpen(recording.WriteRawDataFile("rec.msrd"));
        }

        public void Dispose()
        {
            reader.FileClose();
            recording.Dispose();
        }

        private static ExportEventData Events(string name, params (long, long)[] events)
        {
            return new ExportEventData(name, events.Select(e => new ExportEvent(e.Item1, e.Item2)).ToList());
        }

        /// <summary> Exports with pre time 200 µs, post time 300 µs, timeout 1 ms; returns the header lines and the blocks of data rows. </summary>
        private (string[] header, List<string[]> blocks) Export(EnExportMethod method, ExportEventData event1, ExportEventData event2 = null)
        {
            string fileName = Path.Combine(recording.Folder, "export.txt");
            // The times are given in ns (200000 is 200 µs). The header prints them in whole ms, so
            // it reads "Pre: 0 ms" and "Timeout: 1 ms".
            var args = new ExplorerExportEventArgs(method, 200000, 300000, 1000000, event1, event2) { FileName = fileName };

            EventRelatedExport.Export(reader, args, settings);

            string[] lines = File.ReadAllLines(fileName);
            var blocks = new List<string[]>();
            var block = new List<string>();
            // The first five lines are the header. Each block of rows ends with an empty line.
            foreach (string line in lines.Skip(5))
            {
                if (line.Length == 0)
                {
                    blocks.Add(block.ToArray());
                    block.Clear();
                }
                else
                {
                    block.Add(line);
                }
            }
            // The last block must also end with an empty line, or its rows would be left here.
            Assert.Empty(block);
            return (lines.Take(5).ToArray(), blocks);
        }

        private string Values(long time)
        {
            // Each value is the raw sample times the conversion factor / 1000000, printed with
            // three decimals.
            decimal factor = settings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
            // Every row ends with a tab, like the header lines.
            return string.Join("\t", new[] { 3, 4, 5 }.Select(ch => string.Format("{0:0.000}", (100 * ch + time / 100) * factor))) + "\t";
        }

        /// <summary> The rows of one event: event columns on the first row, then the time from the event start in ms and the values. </summary>
        private string[] Rows(string first, long eventStart, long from, long to)
        {
            var rows = new List<string>();
            // There is one row per 100 µs sample (10 kHz), and the end is excluded.
            for (long t = from; t < to; t += 100)
            {
                // Time is in ms from the event start: (800 - 1000) * 0.001 gives -0.200.
                // Continuation rows leave the two event columns empty.
                rows.Add((t == from ? first : "\t\t") + string.Format("{0:0.000}", (t - eventStart) * 0.001m) + "\t" + Values(t));
            }
            return rows.ToArray();
        }

        [Fact]
        public void AroundEventsWritesPreToPostOfEachEvent()
        {
            var (header, blocks) = Export(EnExportMethod.AroundEvents, Events("Stim", (1000, 1200), (4600, 4800)));

            Assert.Equal("#SolneNor Analyzer Event related Export", header[0]);
            Assert.Equal("#Event: Stim; Pre: 0 ms; Post: 0 ms; Sample Rate: 10000 Hz", header[2]);
            string names = string.Join("\t", new[] { 3, 4, 5 }.Select(id => settings.MeaLayout.GetElectrodeFromHardwareID(id).Name)) + "\t";
            Assert.Equal("#Ev Start\tEv Dur\tTime\t" + names, header[3]);
            Assert.Equal("#[s]\t[s]\t[ms]\t[µV]\t[µV]\t[µV]\t", header[4]);
            Assert.Equal(2, blocks.Count);
            // Worked: 1000 - 200 = 800 up to the event end 1200 + 300 = 1500.
            Assert.Equal(Rows("0.001000\t0.000200\t", 1000, 800, 1500), blocks[0]);
            // the second event's post time is cut at the end of the recording
            Assert.Equal(Rows("0.004600\t0.000200\t", 4600, 4400, 5000), blocks[1]);
        }

        [Fact]
        public void BetweenEventsWritesFromEachEventToTheNext()
        {
            var (header, blocks) = Export(EnExportMethod.BetweenEvents, Events("Stim", (1000, 1200), (2700, 2900)));

            Assert.Equal("#[s]\t[s]\t[ms]\t[µV]\t[µV]\t[µV]\t", header[4]);
            // recording start -> first event -> second event -> recording end
            Assert.Equal(3, blocks.Count);
            // The first block cannot start before the recording start, 0.
            Assert.Equal(Rows("0.000000\t0.001000\t", 0, 0, 1500), blocks[0]);
            // Worked: 1000 - 200 = 800 up to the next event's end 2900 + 300 = 3200.
            Assert.Equal(Rows("0.001000\t0.002700\t", 1000, 800, 3200), blocks[1]);
            Assert.Equal(Rows("0.002700\t0.005000\t", 2700, 2500, 5000), blocks[2]);
        }

        [Fact]
        public void BetweenPairedEventsTakesTheFirstSecondEventWithinTheTimeout()
        {
            var (header, blocks) = Export(EnExportMethod.BetweenPairedEvents,
                Events("Start", (1000, 1000), (3500, 3500)), Events("Stop", (1500, 1600), (2000, 2000), (4800, 4800)));

            Assert.Equal("#Event 1: Start; Event 2: Stop; Pre: 0 ms; Post: 0 ms; Timeout: 1 ms; Sample Rate: 10000 Hz", header[2]);
            // 3500 has no stop within 1 ms
            Assert.Single(blocks);
            // The stop at 1500 is the first one within 1 ms of 1000, so the later stop at 2000 is
            // not used. Rows run from 800 up to that stop's end plus post time, 1600 + 300 = 1900.
            Assert.Equal(Rows("0.001000\t0.001500\t", 1000, 800, 1900), blocks[0]);
        }
    }
}
