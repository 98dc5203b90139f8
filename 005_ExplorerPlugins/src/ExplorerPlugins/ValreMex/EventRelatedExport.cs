/*
 * Writes tab-separated text exports: event-related raw electrode data through Export, and plain
 * event start/duration tables through ExportEvents. Export first writes the header with
 * WriteHeader, which creates or truncates the file. It then picks time windows around single
 * events, between consecutive events, or between paired events. WriteEvent appends each window to
 * the same file, so the header must come first. Window bounds are snapped to the sample grid by
 * RoundTime, using a sample period of 1,000,000 divided by the sample rate. Electrode columns in
 * the header and the data rows come from the same filter over selected channels of the selected
 * array, so they stay aligned.
 */
namespace ExplorerPlugins.ValreMex
{
    using ExplorerPlugins.Common.ExplorerEvents;
    using Branelor.MeaConfigurations;
    using Branelor.RawDataFileIO;
    using CaldaNor;
    using BranelorDisplayControls.EventExplorerDisplay;
    using BranelorDisplayControls.ExplorerDisplay;
    using NorneMex.Core.Streams;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.IO;
    using System.Text;
    using Microsoft.Win32;

    using Math = System.Math;

    public static class EventRelatedExport
    {
        /// <summary>
        /// Separates every column. Comment prefixes the header lines of the data export so that
        /// readers can tell them apart from sample rows.
        /// </summary>
        private static string Separator = "\t";
        private static string Comment = "#";

        /// <summary>
        /// A null or empty file name ends the export before anything is written.
        /// </summary>
        public static void Export(Reader reader, ExplorerExportEventArgs explorerExportEventArgs, SampledDataStreamSettings electrodeSettings)
        {
            var fileName = explorerExportEventArgs.FileName;

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Each value is divided by 1000 here. The header divides again by 1000 and labels the
            // result ms, so a pre of 2000 prints as 2 ms.
            long pre = explorerExportEventArgs.PreTime  / 1000;
            long post = explorerExportEventArgs.PostTime  / 1000;
            long timeout = explorerExportEventArgs.Timeout  / 1000;

            var event1Name = explorerExportEventArgs.ExportEventData1.EventDisplayName;
            // Only the paired method reads ExportEventData2; the other methods get an empty second
            // name.
            var event2Name = explorerExportEventArgs.ExportMethod  == EnExportMethod.BetweenPairedEvents ? explorerExportEventArgs.ExportEventData2.EventDisplayName : string.Empty;

            // The header goes first because WriteHeader creates or overwrites the file, and every
            // WriteEvent call afterwards opens it in append mode.
            WriteHeader(electrodeSettings, pre, post, timeout, event1Name, event2Name, explorerExportEventArgs.ExportMethod , fileName);

            // An export method that none of these cases matches leaves a file with only the
            // header.
            switch (explorerExportEventArgs.ExportMethod )
            {
                case EnExportMethod.AroundEvents:
                    ExportEventsAround(explorerExportEventArgs.ExportEventData1.EventList, reader, electrodeSettings, pre, post, fileName);
                    break;
                case EnExportMethod.BetweenEvents:
                    ExportEventsBetween(explorerExportEventArgs.ExportEventData1.EventList, reader, electrodeSettings, pre, post, fileName);
                    break;
                case EnExportMethod.BetweenPairedEvents:
                    ExportEventsBetweenPaired(explorerExportEventArgs.ExportEventData1.EventList, explorerExportEventArgs.ExportEventData2.EventList, reader, electrodeSettings, pre, post, timeout, fileName);
                    break;
            }
        }

        /// <summary>
        /// The loop body returns on its first pass, so the dialog is shown once. The method returns
        /// the chosen path only when ShowDialog returns true, and null otherwise.
        /// </summary>
        internal static string GetFileNameToSave(string pathToDataFiles)
        {
            var dialog = new SaveFileDialog();
            dialog.DefaultExt = ".txt";
            dialog.Filter = "Raw Data Explorer ASCII Export (*.txt)|*.txt";
            dialog.InitialDirectory = pathToDataFiles;
            dialog.OverwritePrompt = true;

            while (true)
            {
                var result = dialog.ShowDialog();

                if (result == true)
                {
                    return dialog.FileName;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds title, version and a metadata line, then one line of column names and one line of
        /// units. Integer division truncates the ms values, so a pre of 1500 prints as 1 ms.
        /// </summary>
        private static void WriteHeader(SampledDataStreamSettings streamSettings, long pre, long post, long timeout, string event1Name, string event2Name, EnExportMethod method, string fileName)
        {
            var builder = new StringBuilder();
            builder.AppendLine(Comment + "SolneNor Analyzer Event related Export");
            builder.AppendLine(Comment + "Version: 1.0");
            switch (method)
            {
                case EnExportMethod.BetweenPairedEvents:
                    string metaData = string.Format("{0}Event 1: {1}; Event 2: {2};", Comment, event1Name, event2Name);
                    metaData += string.Format(" Pre: {0} ms; Post: {1} ms; Timeout: {2} ms; Sample Rate: {3} Hz", pre / 1000, post / 1000, timeout / 1000, streamSettings.PhysicalUnitInfoHandler.SampleRate);
                    builder.AppendLine(metaData);
                    break;

                default:
                    metaData = string.Format("{0}Event: {1};", Comment, event1Name);
                    metaData += string.Format(" Pre: {0} ms; Post: {1} ms; Sample Rate: {2} Hz", pre / 1000, post / 1000, streamSettings.PhysicalUnitInfoHandler.SampleRate);
                    builder.AppendLine(metaData);
                    break;
            }

            // WriteEvent calls the same helper, which keeps the electrode column order in the data
            // rows equal to this header order.
            var selectedElectrodeIds = GetSelectedElectrodeIdsOfSelectedArray(streamSettings);
            string headerLine1 = string.Empty;
            switch (method)
            {
                case EnExportMethod.AroundEvents:
                    // For AroundEvents the second column holds the event duration; for the other
                    // methods it holds the second event's start.
                    headerLine1 = string.Format("{0}Ev Start{1}Ev Dur{1}Time{1}", Comment, Separator);
                    break;
                case EnExportMethod.BetweenEvents:
                case EnExportMethod.BetweenPairedEvents:
                    headerLine1 = string.Format("{0}Ev Start{1}Ev Stop{1}Time{1}", Comment, Separator);
                    break;
            }

            foreach (var id in selectedElectrodeIds)
            {
                MeaElectrode electrode = streamSettings.MeaLayout.GetElectrodeFromHardwareID(id);
                // Each name is followed by the separator, so the line ends with a trailing tab.
                headerLine1 = headerLine1 + electrode.Name + Separator;
            }

            builder.AppendLine(headerLine1);

            string headerLine2 = string.Empty;

            switch (method)
            {
                case EnExportMethod.AroundEvents:
                    // Both branches give the same unit line: seconds for the two event columns and
                    // ms for the time column.
                    headerLine2 = string.Format("{0}[s]{1}[s]{1}[ms]{1}", Comment, Separator);
                    break;
                case EnExportMethod.BetweenEvents:
                case EnExportMethod.BetweenPairedEvents:
                    headerLine2 = string.Format("{0}[s]{1}[s]{1}[ms]{1}", Comment, Separator);
                    break;
            }

            foreach (var id in selectedElectrodeIds)
            {
                headerLine2 = headerLine2 + "[µV]" + Separator;
            }

            builder.AppendLine(headerLine2);

            // The StreamWriter opens without append, so it creates the file or replaces an
            // existing one.
            using (var sw = new StreamWriter(fileName))
            {
                sw.Write(builder.ToString());
            }
        }

        /// <summary>
        /// Writes one window per event, from X1 minus pre to X2 plus post. The window is clamped to
        /// zero and to the recording duration, then rounded to the sample grid. Example at 10000 Hz
        /// (period 100): X1 12340 with pre 500 gives 11840, which rounds to 11800.
        /// </summary>
        private static void ExportEventsAround(List<ExportEvent> timeList, Reader reader, SampledDataStreamSettings streamSettings, long pre, long post, string fileName)
        {
            foreach (var exportEvent in timeList)
            {
                var sampleRate = (long)(1000000 / streamSettings.PhysicalUnitInfoHandler.SampleRate);
                var start = RoundTime(Math.Max(0, exportEvent.X1 - pre), sampleRate);
                // The stop bound uses the duration of the first recording header only.
                var stop = RoundTime(Math.Min(reader.RecordingHdr[0].Duration, exportEvent.X2 + post), sampleRate);

                WriteEvent(reader, streamSettings, fileName, start, stop, exportEvent, null);
            }
        }

        /// <summary>
        /// Pads the list with a zero-length event at time 0 and one at the recording end. Events A
        /// and B then give three windows in list order: 0 to A, A to B, and B to the end. Each
        /// window runs from one event's X1 to the next event's X2, widened by pre and post.
        /// </summary>
        private static void ExportEventsBetween(List<ExportEvent> timeList, Reader reader, SampledDataStreamSettings streamSettings, long pre, long post, string fileName)
        {
            var newTimeList = new List<ExportEvent>();
            newTimeList.Add(new ExportEvent(0, 0));
            newTimeList.AddRange(timeList);
            newTimeList.Add(new ExportEvent(reader.RecordingHdr[0].Duration, reader.RecordingHdr[0].Duration));

            // Computed once here, not per event as in ExportEventsAround. The cast is applied
            // after the division.
            var sampleRate = (long)(1000000 / streamSettings.PhysicalUnitInfoHandler.SampleRate);

            for (var i = 0; i < newTimeList.Count - 1; i++)
            {
                var exportEvent1 = newTimeList[i];
                var exportEvent2 = newTimeList[i + 1];

                var start = RoundTime(Math.Max(0, exportEvent1.X1 - pre), sampleRate);
                var stop = RoundTime(Math.Min(reader.RecordingHdr[0].Duration, exportEvent2.X2 + post), sampleRate);

                WriteEvent(reader, streamSettings, fileName, start, stop, exportEvent1, exportEvent2);
            }
        }

        /// <summary>
        /// For each list-1 event, this finds the first list-2 event, in list order, that starts
        /// strictly later and less than timeout after it. Example with timeout 1000: X1 5000 pairs
        /// with 5600 (difference 600) but not with 6200 (difference 1200). A list-1 event with no
        /// partner writes nothing, and one list-2 event may pair with several list-1 events.
        /// </summary>
        private static void ExportEventsBetweenPaired(List<ExportEvent> timeList1, List<ExportEvent> timeList2, Reader reader, SampledDataStreamSettings streamSettings, long pre, long post, long timeout, string fileName)
        {
            var sampleRate = (long)(1000000 / streamSettings.PhysicalUnitInfoHandler.SampleRate);

            foreach (var exportEvent1 in timeList1)
            {
                foreach (var exportEvent2 in timeList2)
                {
                    if ((exportEvent2.X1 - exportEvent1.X1 > 0) && (exportEvent2.X1 - exportEvent1.X1 < timeout))
                    {
                        var start = RoundTime(Math.Max(0, exportEvent1.X1 - pre), sampleRate);
                        var stop = RoundTime(Math.Min(reader.RecordingHdr[0].Duration, exportEvent2.X2 + post), sampleRate);

                        WriteEvent(reader, streamSettings, fileName, start, stop, exportEvent1, exportEvent2);

                        // Stops at the first match, so each list-1 event produces at most one
                        // window.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps selected channel IDs whose array in the MEA layout equals SelectedArrayIndex,
        /// preserving the order of GetSelectedChannelIDs.
        /// </summary>
        private static List<int> GetSelectedElectrodeIdsOfSelectedArray(SampledDataStreamSettings streamSettings)
        {
            var selectedElectrodeIds = new List<int>();
            foreach (var id in streamSettings.ChannelStateMap.GetSelectedChannelIDs())
            {
                if (streamSettings.MeaLayout.GetArrayFromHardwareID(id) != streamSettings.SelectedArrayIndex)
                {
                    continue;
                }

                selectedElectrodeIds.Add(id);
            }

            return selectedElectrodeIds;
        }

        /// <summary>
        /// Appends one row per sample in [start, stop) and reads data in chunks. Each row holds two
        /// event columns (filled only on the window's first row), the time relative to the rounded
        /// event-1 start, and one value per electrode. A blank line ends the window.
        /// </summary>
        private static void WriteEvent(Reader reader, SampledDataStreamSettings streamSettings, string fileName, long start, long stop, ExportEvent exportEvent1, ExportEvent exportEvent2)
        {
            var sampleRate = (long)(1000000 / streamSettings.PhysicalUnitInfoHandler.SampleRate);
            const long chunkSize = 1000000;

            // The conversion factor is scaled by 1/1,000,000 and multiplied with each raw int
            // sample below; the header labels these columns µV.
            var conversionFactorInMicroVolts = streamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
            var selectedElectrodeIds = GetSelectedElectrodeIdsOfSelectedArray(streamSettings);

            using (var sw = new StreamWriter(fileName, true))
            {
                // Each read covers at most chunkSize time units, and the last chunk is cut at
                // stop. For example, start 0 and stop 2,500,000 read 0–1,000,000,
                // 1,000,000–2,000,000, and 2,000,000–2,500,000.
                for (long curTime = start; curTime < stop; curTime += chunkSize)
                {
                    var electrodeData = reader.GetChannelData<int>(0, streamSettings.StreamID.Guid, selectedElectrodeIds, curTime, Math.Min(curTime + chunkSize, stop));

                    List<string> totalList = new List<string>();

                    // The row count for the chunk comes from the first returned channel array, and
                    // every electrode is then read at the same index i.
                    var sampleCountInArray = electrodeData.First().Value.Values.First().Length;

                    // curTime2 restarts at the chunk start each chunk. It can equal start only on
                    // the first sample of the first chunk, so the event columns appear once per
                    // window.
                    long curTime2 = curTime;
                    for (var i = 0; i < sampleCountInArray; i++)
                    {
                        var builder = new StringBuilder();
                        if (curTime2 == start)
                        {
                            builder.Append(GetTimeInSeconds(exportEvent1.X1, sampleRate));
                            builder.Append(Separator);
                            if (exportEvent2 != null)
                            {
                                builder.Append(GetTimeInSeconds(exportEvent2.X1, sampleRate));
                                builder.Append(Separator);
                            }
                            else
                            {
                                // Without a second event, column two is the first event's duration
                                // rounded to the sample grid.
                                builder.Append(GetTimeInSeconds(exportEvent1.X2 - exportEvent1.X1, sampleRate));
                                builder.Append(Separator);
                            }
                        }
                        else
                        {
                            // Two empty cells keep the time and electrode columns aligned with the
                            // first row.
                            builder.Append(Separator);
                            builder.Append(Separator);
                        }

                        curTime2 = curTime2 + sampleRate;
                        // Time is computed from curTime and i, not curTime2, as curTime + i·period
                        // − rounded X1, in ms. Example: curTime 11800, i 3, period 100, X1 12300
                        // gives −200, printed as −0.200, so pre-event samples are negative.
                        builder.Append(GetTimeInMilliSeconds(curTime, i, exportEvent1.X1, sampleRate));
                        builder.Append(Separator);
                        foreach (var electrodeId in selectedElectrodeIds)
                        {
                            var valueAsDecimal = (decimal)electrodeData[electrodeId].Values.First()[i] * conversionFactorInMicroVolts;
                            builder.Append(string.Format("{0:0.000}", valueAsDecimal));
                            builder.Append(Separator);
                        }

                        // Rows are buffered for the whole chunk and written after the chunk is
                        // built.
                        totalList.Add(builder.ToString());
                    }

                    foreach (var line in totalList)
                    {
                        sw.WriteLine(line);
                    }
                }

                // The blank line separates this window from the next one appended to the file.
                sw.WriteLine(string.Empty);
            }
        }

        /// <summary>
        /// Rounds to the sample grid, then scales by 1e-6 with six decimals. Example: 12340 with
        /// period 100 gives 12300, printed as 0.012300.
        /// </summary>
        private static string GetTimeInSeconds(long time, long sampleRate)
        {
            return string.Format("{0:0.000000}", RoundTime(time, sampleRate) * 0.000001m);
        }

        private static string GetTimeInMilliSeconds(long curTime, int sampleCount, long start, long sampleRate)
        {
            return string.Format("{0:0.000}", (decimal)(curTime + sampleCount * sampleRate - RoundTime(start, sampleRate)) * 0.001m);
        }

        /// <summary>
        /// Exports the events in the text file as a tab separated text file
        /// </summary>
        /// <param name="fileName">
        /// The file to write.
        /// </param>
        /// <param name="eventPlotItems">
        /// The event plot items.
        /// </param>
        public static void ExportEvents(string fileName, List<EventPlotData> eventPlotItems)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The header holds three fixed lines and then the event names joined by tabs.
            var headerLines = GetHeaderLines(eventPlotItems);

            var dataLines = new List<List<string>>();

            foreach (var eventPlotDatum in eventPlotItems)
            {
                var dataLine = new List<string>();

                foreach (var eventCoordinates in eventPlotDatum.EventCoordinatesList)
                {
                    // Each cell holds the start and the duration joined by a semicolon, inside a
                    // tab-separated column.
                    dataLine.Add(eventCoordinates.X1.ToString() + ";" + (eventCoordinates.X2 - eventCoordinates.X1));
                }

                dataLines.Add(dataLine);
            }

            // dataLines holds one list per plot item; GetTotalList turns these lists into columns
            // of text rows.
            var totalList = GetTotalList(dataLines);

            WriteTextFile(fileName, headerLines, totalList);
        }

        /// <summary>
        /// Transposes the lists: row i takes item i from each list, and a shorter list leaves an
        /// empty cell. Every row ends with a separator. Example: [a, b] and [c] give "a\tc\t" and
        /// "b\t\t". Empty input gives no rows.
        /// </summary>
        private static List<string> GetTotalList(List<List<string>> dataLine)
        {
            var totalList = new List<string>();

            var maxLength = 0;
            foreach (var line in dataLine)
            {
                if (line.Count > maxLength)
                {
                    maxLength = line.Count;
                }
            }

            // go through all items in the line
            for (var i = 0; i < maxLength; i++)
            {
                var lineItem = string.Empty;

                // go through each dataLine and insert items to lineItems
                foreach (var line in dataLine)
                {
                    if (line.Count > i)
                    {
                        lineItem = lineItem + line[i];
                    }

                    lineItem = lineItem + Separator;
                }

                totalList.Add(lineItem);
            }

            return totalList;
        }

        private static void WriteTextFile(string filePath, List<string> headerLines, List<string> lines)
        {
            // FileMode.Create replaces any existing file, and lines are written in UTF-8 with
            // Environment.NewLine.
            using (var sw = new StreamWriter(new FileStream(filePath, FileMode.Create), Encoding.UTF8))
            {
                foreach (var line in headerLines)
                {
                    sw.Write(line + Environment.NewLine);
                }

                foreach (var line in lines)
                {
                    sw.Write(line + Environment.NewLine);
                }
            }
        }

        private static List<string> GetHeaderLines(List<EventPlotData> eventPlotItems)
        {
            var headerLines = new List<string>();
            headerLines.Add("SolneNor Analyzer Event Export");
            headerLines.Add("Version: 1.0");
            headerLines.Add("Time Unit: µs");

            var headerLine = string.Empty;

            foreach (var eventPlotData in eventPlotItems.WithIndex())
            {
                headerLine += eventPlotData.Value.EventName;

                // The separator is skipped after the last name, so this line has no trailing tab,
                // unlike the data rows.
                if (!eventPlotData.IsLast)
                {
                    headerLine = headerLine + Separator;
                }
            }

            headerLines.Add(headerLine);
            return headerLines;
        }

        /// <summary>
        /// Rounds to the nearest multiple of sampleRate, with halves going up for non-negative
        /// times. Example with period 100: 150 gives 200 and 149 gives 100.
        /// </summary>
        private static long RoundTime(long time, long sampleRate)
        {
            return ((time + (sampleRate / 2)) / sampleRate) * sampleRate;
        }
    }
}
