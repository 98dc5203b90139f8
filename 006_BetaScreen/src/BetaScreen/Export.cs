using Branelor.MeaConfigurations;
using Syncfusion.XlsIO;

using System;
using System.Collections.Generic;
using System.IO;

namespace BetaScreen
{
    /// <summary>
    /// Provides services regarding the export of experiment results and conditions.
    /// </summary>
    public partial class Export
    {
        /// <summary>
        /// Gets the file name extension of Excel workbooks.
        /// </summary>
        public const string ExcelExtension = ".xlsx";

        /// <summary>
        /// Factor converting microseconds to seconds.
        /// </summary>
        const double OrderOfDecimalPointsMicroToSeconds = 1e-06;

        /// <summary>
        /// Factor converting micro units to milli units.
        /// </summary>
        const double OrderOfDecimalPointsMicroToMilli = 0.001;

        /// <summary>
        /// Factor converting a fraction to a percentage.
        /// </summary>
        const double OrderOfPercentage = 100d;

        /// <summary>
        /// Exports a subset of experiment results and conditions to Excel.
        /// </summary>
        /// <param name="results">A set of results attached to the specified regions of interest.</param>
        /// <param name="rois">A set of regions of interest.</param>
        /// <param name="experimentLog">An experiment log.</param>
        /// <param name="pathWithoutFileExtension">The path of the file or directory to be written, omitting the file extension.</param>
        /// <param name="configuration">The flags selecting the exported parts; all parts are exported if omitted.</param>
        /// <returns>True if export succeeds.</returns>
        public static bool ExportToExcel(Analysis.Results results, List<Analysis.Interval> rois, ExperimentLog experimentLog, string pathWithoutFileExtension, Configuration configuration = null)
        {
            if (configuration == null)
            {
                // A null configuration is replaced by a default instance that exports every part.
                // The recursion goes only one level deep because the new argument is never null.
                return ExportToExcel(results, rois, experimentLog, pathWithoutFileExtension, new Configuration());
            }

            // Any exception from a writer or from saving ends up in the catch below. Because
            // SaveAs comes after all writers, a failure part-way writes no file.
            try
            {
                // The using block disposes the engine even when a writer throws.
                using (var excelEngine = new ExcelEngine())
                {
                    var application = excelEngine.Excel;
                    // This sets the file format version that SaveAs uses for the .xlsx file.
                    application.DefaultVersion = ExcelVersion.Excel2013;

                    // The workbook must be created with at least one sheet, so it starts with a
                    // placeholder sheet. That sheet is removed once the selected sheets exist.
                    var workbook = application.Workbooks.Create(new string[] { Config.SheetDefaultName });

                    workbook.Author = Config.DefaultAuthor;
                    workbook.BuiltInDocumentProperties.Comments = Config.DefaultDocumentComment;
                    workbook.BuiltInDocumentProperties.Author = Config.DefaultAuthor;
                    workbook.BuiltInDocumentProperties.Company = Config.DefaultDocumentCompany;
                    workbook.BuiltInDocumentProperties.CreationDate = DateTime.Now;

                    // This single named style is shared by the log, settings and hardware sheets
                    // to mark their section headers.
                    var headerStyle = workbook.Styles.Add(Config.CellStyleHeaderName);
                    headerStyle.Font.Bold = true;
                    headerStyle.Font.Italic = true;

                    // export raw spike data
                    if (configuration.ExportSpikesRaw) WriteSpikesRaw(workbook, results, experimentLog.HardwareInfo.HeadstageInfo.Electrodes);

                    // export raw burst data
                    if (configuration.ExportBurstsRaw) WriteBurstsRaw(workbook, results, experimentLog.HardwareInfo.HeadstageInfo.Electrodes);

                    // export results per electrode
                    if(configuration.ExportElectrodeSpikeCount ||
                        configuration.ExportElectrodeBurstCount ||
                        configuration.ExportElectrodeFOPP ||
                        configuration.ExportElectrodeBurstDuration ||
                        configuration.ExportElectrodeInterBurstInterval ||
                        configuration.ExportElectrodeSpikesPerBurst)
                        WriteResults(workbook, results, rois, experimentLog.HardwareInfo.HeadstageInfo.Electrodes);

                    // export results for the meta electrodes
                    if (configuration.ExportMetaSpikeCount ||
                        configuration.ExportMetaBurstCount ||
                        configuration.ExportMetaFOPP ||
                        configuration.ExportMetaBurstDuration ||
                        configuration.ExportMetaInterBurstInterval ||
                        configuration.ExportMetaSpikesPerBurst)
                        WriteResultsMeta(workbook, results, rois);

                    // export experiment log
                    if (configuration.ExportLog) WriteExperimentLog(workbook, experimentLog, headerStyle);

                    // export experiment settings
                    if (configuration.ExportSettings) WriteExperimentSettings(workbook, experimentLog.ExperimentSettings, headerStyle);

                    // export lab book
                    if (configuration.ExportLabBook) WriteLabBook(workbook, experimentLog.ExperimentSettings.LabBook);

                    // export hardware info
                    if (configuration.ExportHardwareInfo) WriteHardwareInfo(workbook, experimentLog.HardwareInfo, headerStyle);

                    // export software info
                    if (configuration.ExportSoftwareInfo) WriteSoftwareInfo(workbook, experimentLog.SoftwareInfo);

                    // delete the dummy worksheet (must not exist twice with the same name)
                    workbook.Worksheets.Remove(Config.SheetDefaultName);

                    // save and close workbook
                    if (workbook.Worksheets.Count > 0) workbook.SaveAs(pathWithoutFileExtension + ExcelExtension);
                    // Close runs whether or not a file was saved.
                    workbook.Close();
                }

                // The method also returns true when every flag is off. In that case no sheet
                // remains and no file is written.
                return true;
            }
            catch (Exception e)
            {
                // The exception is only written to the console, so the caller sees false without
                // any detail.
                Console.WriteLine(e);
            }

            // This point is reached only after an exception has been caught.
            return false;
        }

        /// <summary>
        /// Writes all spikes detected during the recording.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the spike information.</param>
        /// <param name="results">The analysis results.</param>
        /// <param name="electrodes">All inactive and active electrodes included in the experiment.</param>
        static void WriteSpikesRaw(IWorkbook workbook, Analysis.Results results, Dictionary<int, MeaElectrode> electrodes)
        {
            // Each writer creates its sheet under a fixed name, and ExportToExcel calls each
            // writer at most once per workbook.
            var worksheet = workbook.Worksheets.Create(Config.SheetNameSpike);

            int col = 1, row = 1;
            int firstRow = row;

            // Channels are placed side by side, two columns each, and every channel restarts at
            // row 1. The third channel therefore starts at column 5.
            foreach (var channel in results.Channels.Values)
            {
                int firstColumn = col;
                row = firstRow;

                // The header label combines the electrode name, an underscore, the channel ID and
                // a suffix. A channel ID that is missing from electrodes throws
                // KeyNotFoundException, which ExportToExcel catches, and then no file is saved.
                string electrode = electrodes[channel.ID].Name + Config.DelimiterUnderScore + channel.ID + Config.MeaElectrodePrefix;
                worksheet.SetValueRowCol(electrode + Config.HeaderSuffixTime, row, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderSuffixAmplitude, row, col++);
                row++;

                foreach (var spike in channel.Spikes)
                {
                    // Each spike row restarts at the channel's first column, so the header and
                    // data columns of a channel line up.
                    col = firstColumn;

                    // Each spike time stamp is written in seconds (s) (1st column) and its amplitude (2nd column);
                    // Engineering micro is corresponding to 0.000001 (= -6 order of decimal point).
                    worksheet.SetValueRowCol(spike.TimeStamp * OrderOfDecimalPointsMicroToSeconds, row, col++);
                    // The amplitude is scaled by 0.001, so an amplitude of 25 is written as 0.025.
                    worksheet.SetValueRowCol(spike.Amplitude * OrderOfDecimalPointsMicroToMilli, row, col++);
                    row++;
                }
            }

            // The range up to col covers every column used by the channel pairs.
            for (int i = 1; i <= col; i++)
                worksheet.AutofitColumn(i);
        }

        /// <summary>
        /// Writes all bursts detected during the recording.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the burst information.</param>
        /// <param name="results">The analysis results.</param>
        /// <param name="electrodes">All inactive and active electrodes included in the experiment.</param>
        static void WriteBurstsRaw(IWorkbook workbook, Analysis.Results results, Dictionary<int, MeaElectrode> electrodes)
        {
            var worksheet = workbook.Worksheets.Create(Config.SheetNameBurst);

            int col = 1, row = 1;
            int firstRow = row;

            // Each channel takes three adjacent columns and restarts at row 1. The second channel
            // therefore starts at column 4.
            foreach (var channel in results.Channels.Values)
            {
                int firstColumn = col;
                row = firstRow;

                string electrode = electrodes[channel.ID].Name + Config.DelimiterUnderScore + channel.ID + Config.MeaElectrodePrefix;
                worksheet.SetValueRowCol(electrode + Config.HeaderSuffixTime, row, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderSuffixDuration, row, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderSuffixNumberOfSpikes, row, col++);
                row++;

                foreach (var burst in channel.Bursts)
                {
                    col = firstColumn;

                    // Each burst start is written in seconds (s) (1st column);
                    // The burst duration is written in milliseconds (ms) (2nd column);
                    // The number of detected spikes is written as integer (3rd column).
                    worksheet.SetValueRowCol(burst.From * OrderOfDecimalPointsMicroToSeconds, row, col++);
                    // The duration is converted from microseconds to milliseconds: 250000 µs is
                    // written as 250.
                    worksheet.SetValueRowCol(burst.Duration * OrderOfDecimalPointsMicroToMilli, row, col++);
                    worksheet.SetValueRowCol(burst.NumberOfSpikes, row, col++);
                    row++;
                }
            }

            for (int i = 1; i <= col; i++)
                worksheet.AutofitColumn(i);
        }

        /// <summary>
        /// Writes experiment results per channel.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the experiment results.</param>
        /// <param name="results">The analysis results.</param>
        /// <param name="rois">The defined regions of interest / measurement interval definitions.</param>
        /// <param name="electrodes">All inactive and active electrodes included in the experiment.</param>
        static void WriteResults(IWorkbook workbook, Analysis.Results results, List<Analysis.Interval> rois, Dictionary<int, MeaElectrode> electrodes)
        {
            // All six measures are written for every channel whenever this sheet is created. The
            // individual ExportElectrode* flags only decide, together, whether WriteResults runs
            // at all, not which columns appear.
            var worksheet = workbook.Worksheets.Create(Config.SheetNameResults);

            //
            // Setup header.
            //

            int rowHeader = 1, col = 1;

            worksheet.SetValueRowCol(Config.ColumnHeaderCondition, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderFrom, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderTo, rowHeader, col++);

            // write one row per region of interest
            for (int i = 0; i < rois.Count; i++)
            {
                col = 1;
                rowHeader++;

                worksheet.SetValueRowCol(rois[i].Index, rowHeader, col++);
                // ROI bounds are stored in microseconds and written in seconds: 1500000 µs becomes
                // 1.5.
                worksheet.SetValueRowCol(rois[i].From * OrderOfDecimalPointsMicroToSeconds, rowHeader, col++);
                worksheet.SetValueRowCol(rois[i].To * OrderOfDecimalPointsMicroToSeconds, rowHeader, col++);
            }

            int firstRow = 1;

            // write the measures of each channel next to each other
            foreach (var channel in results.Channels.Values)
            {
                rowHeader = firstRow;
                // Each channel occupies six adjacent columns, starting after the three ROI
                // columns. With col starting at 4, the first channel uses columns 4 to 9 and the
                // second uses 10 to 15.
                int exportedDataWidthStart = col;

                string electrode = electrodes[channel.ID].Name + Config.DelimiterUnderScore + channel.ID + Config.MeaElectrodePrefix;

                worksheet.SetValueRowCol(electrode + Config.HeaderPrefixSpike, rowHeader, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderPrefixBurst, rowHeader, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderPrefixFopp, rowHeader, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderPrefixBurstDuration, rowHeader, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderPrefixInterBurstInterval, rowHeader, col++);
                worksheet.SetValueRowCol(electrode + Config.HeaderPrefixSpikesPerBurst, rowHeader, col++);
                rowHeader++;

                // write values
                for (int measurementNumber = 0; measurementNumber < channel.GetNumberOfMeasurements(); measurementNumber++)
                {
                    col = exportedDataWidthStart;

                    worksheet.SetValueRowCol(channel.SpikeCountPerMeasurement[measurementNumber], rowHeader, col++);
                    worksheet.SetValueRowCol(channel.BurstCountPerMeasurement[measurementNumber], rowHeader, col++);
                    // FOPP is stored as a fraction and written as a percentage: 0.35 becomes 35.
                    worksheet.SetValueRowCol(channel.FoppPerMeasurement[measurementNumber] * OrderOfPercentage, rowHeader, col++);

                    // A measurement without bursts has no statistics. Its cell is left empty
                    // instead of holding zero, so the sheet does not report a duration for it.
                    if (channel.BurstDurationStatisticsPerMeasurement[measurementNumber].Count > 0)
                        worksheet.SetValueRowCol(channel.BurstDurationStatisticsPerMeasurement[measurementNumber].Mean * OrderOfDecimalPointsMicroToMilli, rowHeader, col);
                    // This column advance is unconditional so that later columns stay aligned
                    // whether or not the cell above was written.
                    col++;

                    if (channel.InterBurstIntervalStatisticsPerMeasurement[measurementNumber].Count > 0)
                        worksheet.SetValueRowCol(channel.InterBurstIntervalStatisticsPerMeasurement[measurementNumber].Mean * OrderOfDecimalPointsMicroToMilli, rowHeader, col);
                    col++;

                    if (channel.SpikesPerBurstStatisticsPerMeasurement[measurementNumber].Count > 0)
                        worksheet.SetValueRowCol(channel.SpikesPerBurstStatisticsPerMeasurement[measurementNumber].Mean, rowHeader, col);
                    col++;

                    rowHeader++;
                }
            }

            for (int i = 1; i <= col; i++)
                worksheet.AutofitColumn(i);
        }

        /// <summary>
        /// Writes the meta electrodes if defined.
        /// </summary>
        /// <param name="workbook">The export workbook.</param>
        /// <param name="results">The analysis results that contains also the label of the meta electrode if defined.</param>
        /// <param name="rois">The regions of interests.</param>
        static void WriteResultsMeta(IWorkbook workbook, Analysis.Results results, List<Analysis.Interval> rois)
        {
            // The same rule applies here as for the per-channel sheet. Any ExportMeta* flag
            // produces all seven columns, and none of the flags removes a single column.
            var worksheet = workbook.Worksheets.Create(Config.SheetNameResultsMeta);

            //
            // Setup header.
            //

            int rowHeader = 1, col = 1;

            worksheet.SetValueRowCol(Config.ColumnHeaderCondition, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderFrom, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderTo, rowHeader, col++);

            // write one row per region of interest
            for (int i = 0; i < rois.Count; i++)
            {
                col = 1;
                rowHeader++;

                worksheet.SetValueRowCol(rois[i].Index, rowHeader, col++);
                worksheet.SetValueRowCol(rois[i].From * OrderOfDecimalPointsMicroToSeconds, rowHeader, col++);
                worksheet.SetValueRowCol(rois[i].To * OrderOfDecimalPointsMicroToSeconds, rowHeader, col++);
            }

            // The meta measures start right after the three ROI columns, at column 4. The header
            // row is reset to 1 so they sit on the same header row as the condition columns.
            int exportedDataWidthStart = col;
            rowHeader = 1;

            worksheet.SetValueRowCol(Config.ColumnHeaderSpikeCount, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderBurstCount, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderFopp, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderBurstDuration, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderInterBurstInterval, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderSpikesPerBurst, rowHeader, col++);
            worksheet.SetValueRowCol(Config.ColumnHeaderChannelCount, rowHeader, col++);

            // write table data
            if (results.MetaPerMeasurement.Count > 0)
            {
                col = exportedDataWidthStart;
                rowHeader++;

                // One row is written per entry, starting at row 2, in the enumeration order of
                // MetaPerMeasurement. Rows line up with the ROI rows only as far as that order
                // matches the rois list.
                foreach (var meta in results.MetaPerMeasurement.Values)
                {
                    col = exportedDataWidthStart;

                    // An empty statistic leaves its cell blank. The column still advances below,
                    // so the columns keep their positions.
                    if (meta.SpikeCount.Count > 0)
                        worksheet.SetValueRowCol(meta.SpikeCount.Mean, rowHeader, col);
                    col++;

                    if (meta.BurstCount.Count > 0)
                        worksheet.SetValueRowCol(meta.BurstCount.Mean, rowHeader, col);
                    col++;

                    // This uses the same fraction-to-percentage scaling as the per-channel sheet.
                    if (meta.FOPP.Count > 0)
                        worksheet.SetValueRowCol(meta.FOPP.Mean * OrderOfPercentage, rowHeader, col);
                    col++;

                    if (meta.BurstDuration.Count > 0)
                        worksheet.SetValueRowCol(meta.BurstDuration.Mean * OrderOfDecimalPointsMicroToMilli, rowHeader, col);
                    col++;

                    if (meta.InterBurstInterval.Count > 0)
                        worksheet.SetValueRowCol(meta.InterBurstInterval.Mean * OrderOfDecimalPointsMicroToMilli, rowHeader, col);
                    col++;

                    if (meta.SpikesPerBurst.Count > 0)
                        worksheet.SetValueRowCol(meta.SpikesPerBurst.Mean, rowHeader, col);
                    col++;

                    worksheet.SetValueRowCol(meta.BurstDuration.Count, rowHeader, col++);

                    rowHeader++;
                }
            }

            for (int i = 1; i <= col; i++)
                worksheet.AutofitColumn(i);
        }

        /// <summary>
        /// Writes all experiment parameters to Excel.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the experiment parameters.</param>
        /// <param name="experimentLog">The experiment log.</param>
        /// <param name="headerStyle">The cell (excel) style that is used for header style. Header cells are highlighted depending on this style.</param>
        static void WriteExperimentLog(IWorkbook workbook, ExperimentLog experimentLog, IStyle headerStyle)
        {
            var worksheet = workbook.Worksheets.Create(Config.SheetNameLog);

            // widthEnd is the column cursor. lastColumnWidth keeps the widest table header so that
            // the final autofit covers every table on the sheet.
            int widthEnd = 1, row = 1;
            int lastColumnWidth = widthEnd;

            worksheet.SetValueRowCol(Config.HeaderLogGeneral, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(experimentLog.GUID.ToString(), row, widthEnd);

            // Adding 3 to a row that holds a value leaves two blank rows before the next section.
            row += 3;
            worksheet.SetValueRowCol(Config.HeaderLogDateAndTime, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(experimentLog.DateTimeStart.ToString(Config.DateFormat), row, widthEnd);

            row += 3;
            worksheet.SetValueRowCol(Config.HeaderLogDuration, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            // Hours come from TotalHours truncated to a whole number, so they keep counting past
            // one day. For example, 1 day 2 h 5 min 7 s gives 26 for the hours, not 2. Minutes and
            // seconds are the 0 to 59 components.
            worksheet.SetValueRowCol(((long)experimentLog.Duration.TotalHours).ToString(Config.DurationNumberFormat) + Config.DurationTimeSeparator +
                                     experimentLog.Duration.Minutes.ToString(Config.DurationNumberFormat) + Config.DurationTimeSeparator +
                                     experimentLog.Duration.Seconds.ToString(Config.DurationNumberFormat), row, widthEnd);

            row += 3;
            worksheet.SetValueRowCol(Config.HeaderLogTestSeries, row, widthEnd);

            worksheet.Range[row, widthEnd].CellStyle = headerStyle;
            row++;

            worksheet.SetValueRowCol(Config.HeaderLogPlate, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogCompound, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogDose, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogNotes, row, widthEnd++);

            lastColumnWidth = Math.Max(lastColumnWidth, widthEnd);

            row++;

            foreach (var compound in experimentLog.TestSeries.Values)
            {
                widthEnd = 1;
                // Compound indices are stored zero-based and shown one-based.
                worksheet.SetValueRowCol(compound.Index + 1, row, widthEnd++);
                worksheet.SetValueRowCol(compound.Compound, row, widthEnd++);
                worksheet.SetValueRowCol(CaldaNor.Convert.Dose(compound.Dose), row, widthEnd++);
                worksheet.SetValueRowCol(compound.Notes, row, widthEnd++);

                row++;
            }

            widthEnd = 1;

            // Here row is already one past the last data row, so adding 2 keeps the same two blank
            // rows as the other sections.
            row += 2;
            worksheet.SetValueRowCol(Config.HeaderLogExperimentCycles, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.HeaderLogCycle, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogApplyCompoundFrom, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogApplyCompoundTo, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogWashInFrom, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogWashInTo, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogMeasurementFrom, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogMeasurementTo, row, widthEnd++);

            lastColumnWidth = Math.Max(lastColumnWidth, widthEnd);

            row++;

            foreach (var cycle in experimentLog.ExperimentCycles.Values)
            {
                widthEnd = 1;

                // The cycle number is shown one-based, the same way as the compound index.
                worksheet.SetValueRowCol(cycle.Index + 1, row, widthEnd++);

                // Each phase writes into a fixed pair of columns relative to the cycle number
                // column. Apply compound goes to columns 2 and 3, wash-in to 4 and 5, and
                // measurement to 6 and 7, matching the header order above. A phase that is missing
                // from the cycle leaves its pair empty, and phase types not listed in the switch
                // are ignored.
                foreach (var phase in cycle.Phases.Values)
                {
                    switch (phase.Type)
                    {
                        case InfoPhase.enPhase.ApplyCompound:
                            // Apply-compound times are written only when a predefined wash-in
                            // duration is set or the experiment runs in manual mode. Otherwise
                            // both cells get the ColumnDataNone placeholder, so the row is never
                            // blank in those columns.
                            if (experimentLog.ExperimentSettings.ExperimentFlow.PredefinedWashInDuration > 0 || experimentLog.ExperimentSettings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Manual)
                            {
                                worksheet.SetValueRowCol(phase.TimestampFrom * OrderOfDecimalPointsMicroToSeconds, row, widthEnd);
                                worksheet.SetValueRowCol(phase.TimestampTo * OrderOfDecimalPointsMicroToSeconds, row, widthEnd + 1);
                            }
                            else
                            {
                                worksheet.SetValueRowCol(Config.ColumnDataNone, row, widthEnd);
                                worksheet.SetValueRowCol(Config.ColumnDataNone, row, widthEnd + 1);
                            }
                            break;
                        case InfoPhase.enPhase.WashIn:
                            worksheet.SetValueRowCol(phase.TimestampFrom * OrderOfDecimalPointsMicroToSeconds, row, widthEnd + 2);
                            worksheet.SetValueRowCol(phase.TimestampTo * OrderOfDecimalPointsMicroToSeconds, row, widthEnd + 3);
                            break;
                        case InfoPhase.enPhase.Measurement:
                            worksheet.SetValueRowCol(phase.TimestampFrom * OrderOfDecimalPointsMicroToSeconds, row, widthEnd + 4);
                            worksheet.SetValueRowCol(phase.TimestampTo * OrderOfDecimalPointsMicroToSeconds, row, widthEnd + 5);
                            break;
                    }
                }

                row++;
            }

            widthEnd = 1;

            row += 2;

            worksheet.SetValueRowCol(Config.HeaderLogMarkers, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.HeaderLogMarker, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogTime, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogName, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogNote, row, widthEnd++);

            lastColumnWidth = Math.Max(lastColumnWidth, widthEnd);

            row++;
            foreach (var item in experimentLog.Markers.Values)
            {
                widthEnd = 1;

                worksheet.SetValueRowCol(item.Index, row, widthEnd++);
                worksheet.SetValueRowCol(item.TimeStampExperiment * OrderOfDecimalPointsMicroToSeconds, row, widthEnd++);
                worksheet.SetValueRowCol(item.Title, row, widthEnd++);
                worksheet.SetValueRowCol(item.Note, row, widthEnd++);

                row++;
            }

            // The autofit range uses the widest table header, not the current cursor, because
            // widthEnd has been reset to 1 by now.
            for (int i = 1; i <= lastColumnWidth; i++)
                worksheet.AutofitColumn(i);
        }

        /// <summary>
        /// Writes all experiment settings to Excel.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the experiment parameters.</param>
        /// <param name="experimentSettings">The experiment settings.</param>
        /// <param name="headerStyle">The cell (excel) style that is used for header style. Header cells are highlighted depending on this style.</param>
        static void WriteExperimentSettings(IWorkbook workbook, SettingsExperiment experimentSettings, IStyle headerStyle)
        {
            var worksheet = workbook.Worksheets.Create(Config.SheetNameSettings);

            int widthEnd = 1, row = 1;
            int lastColumnWidth = widthEnd;

            // write core settings
            worksheet.SetValueRowCol(Config.ExperimentFlow, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.ExperimentMode, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.ExperimentFlow.ExperimentMode, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.ExperimentModeWashIn, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.ExperimentFlow.PredefinedWashInDuration, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.ExperimentModeMeasurement, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.ExperimentFlow.PredefinedMeasurementDuration, row, widthEnd + 1);

            row += 3;
            worksheet.SetValueRowCol(Config.TestSeriesPredefined, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.HeaderLogPlate, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogCompound, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogDose, row, widthEnd++);
            worksheet.SetValueRowCol(Config.HeaderLogNotes, row, widthEnd++);

            foreach (var compound in experimentSettings.PredefinedSeries.Values)
            {
                widthEnd = 1;

                // The row is advanced before writing here. After the loop, row therefore points at
                // the last written row, and adding 3 again leaves two blank rows.
                row++;
                worksheet.SetValueRowCol(compound.Index + 1, row, widthEnd++);
                worksheet.SetValueRowCol(compound.Compound, row, widthEnd++);
                worksheet.SetValueRowCol(CaldaNor.Convert.Dose(compound.Dose), row, widthEnd++);
                worksheet.SetValueRowCol(compound.Notes, row, widthEnd++);
            }

            // Only the predefined series table is wider than the two-column label and value rows,
            // so it sets the autofit range.
            lastColumnWidth = Math.Max(lastColumnWidth, widthEnd);

            widthEnd = 1;

            row += 3;
            worksheet.SetValueRowCol(Config.TemperatureControl, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.TemperatureTargetValue, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.TemperatureControl.TargetTemperature, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.TemperatureHasIntegratedTemperatureControl, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.TemperatureControl.HardwareWithIntegratedTemperatureControl, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.TemperatureConnected, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.TemperatureControl.IsConnected, row, widthEnd + 1);

            row += 3;
            worksheet.SetValueRowCol(Config.SpikeDetection, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.SpikeDetectionOnChannelBasis, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.SpikeDetector.Target, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.SpikeDetectionStdDevFactor, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.SpikeDetector.StdDevFactor, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.SpikeDetectionDeadTime, row, widthEnd);
            // The dead time is converted from microseconds to milliseconds: 3000 µs becomes 3.
            worksheet.SetValueRowCol(experimentSettings.Analysis.SpikeDetector.DeadTime * OrderOfDecimalPointsMicroToMilli, row, widthEnd + 1);

            row += 3;
            worksheet.SetValueRowCol(Config.BurstOnSetAndEnd, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.BurstOnSetAndEndMinNumberofSpikesInBurst, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.BurstAnalyzer.MinNumberOfSpikesInBurst, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.BurstOnSetAndEndMinBurstDuration, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.BurstAnalyzer.MinBurstDuration * OrderOfDecimalPointsMicroToMilli, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.BurstOnSetAndEndMinSpikeFrequency, row, widthEnd);
            // The minimum burst start frequency is derived from the maximum start inter-spike
            // interval: 100000 µs becomes 0.1 s, and 1 / 0.1 gives 10 Hz. An interval of zero
            // divides a double by zero, so the cell gets positive infinity instead of an exception
            // being thrown.
            worksheet.SetValueRowCol(1d / (experimentSettings.Analysis.BurstAnalyzer.MaxStartInterSpikeInterval * OrderOfDecimalPointsMicroToSeconds), row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.BurstOnSetAndEndMinSpikeFrequencyEnd, row, widthEnd);
            // The end frequency is derived the same way from the maximum end inter-spike interval:
            // 250000 µs becomes 0.25 s, which gives 4 Hz.
            worksheet.SetValueRowCol(1d / (experimentSettings.Analysis.BurstAnalyzer.MaxEndInterSpikeInterval * OrderOfDecimalPointsMicroToSeconds), row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.BurstOnSetAndEndMaxMergeInterval, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.BurstAnalyzer.MaxMergeInterval * OrderOfDecimalPointsMicroToMilli, row, widthEnd + 1);

            row += 3;
            worksheet.SetValueRowCol(Config.RegionOfInterestHandling, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.BorderOverlapBurstHandling, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.Statistics.BorderOverlapBurstHandling, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.CompleteOverlapBurstHandling, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.Statistics.CompleteOverlapBurstHandling, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.MetaStatisticalValue, row, widthEnd);
            worksheet.SetValueRowCol(experimentSettings.Analysis.Statistics.StatisticalValueForMetaAnalysis, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.DefaultRoiSize, row, widthEnd);
            // The default ROI size is converted from microseconds to seconds.
            worksheet.SetValueRowCol(experimentSettings.Analysis.Statistics.DefaultRoiSize * OrderOfDecimalPointsMicroToSeconds, row, widthEnd + 1);

            for (int i = 1; i <= lastColumnWidth; i++)
                worksheet.AutofitColumn(i);

        }

        /// <summary>
        /// Writes the lab book entries.
        /// </summary>
        /// <param name="workbook">The export workbook.</param>
        /// <param name="labBook">The settings of the lab book.</param>
        static void WriteLabBook(IWorkbook workbook, PropertyLabBook labBook)
        {
            var worksheet = workbook.Worksheets.Create(Config.SheetNameLabBook);

            int row, col;
            string noData = Config.LabBookDataNone;

            row = 1;
            col = 1;

            worksheet.SetValueRowCol(Config.HeaderLabBook, row, col);
            // Only an empty string is replaced by the placeholder. A null value is not equal to
            // string.Empty and is passed on unchanged.
            string project = labBook.Project == string.Empty ? noData : labBook.Project;
            worksheet.SetValueRowCol(project, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLogGeneral, row, col);
            string sampleId = labBook.Experiment == string.Empty ? noData : labBook.Experiment;
            worksheet.SetValueRowCol(sampleId, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLabBookInstitution, row, col);
            string institution = labBook.Institution == string.Empty ? noData : labBook.Institution;
            worksheet.SetValueRowCol(institution, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLabBookDirector, row, col);
            string director = labBook.Director == string.Empty ? noData : labBook.Director;
            worksheet.SetValueRowCol(director, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLabBookAssistant, row, col);
            string assistant = labBook.Assistant == string.Empty ? noData : labBook.Assistant;
            worksheet.SetValueRowCol(assistant, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLabBookCompound, row, col);
            string compound = labBook.Compound == string.Empty ? noData : labBook.Compound;
            worksheet.SetValueRowCol(compound, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLabBookMedium, row, col);
            string medium = labBook.Medium == string.Empty ? noData : labBook.Medium;
            worksheet.SetValueRowCol(medium, row, col + 1);

            row++;
            worksheet.SetValueRowCol(Config.HeaderLogNotes, row, col);
            string notes = labBook.Notes == string.Empty ? noData : labBook.Notes;
            worksheet.SetValueRowCol(notes, row, col + 1);

            worksheet.AutofitColumn(col);
            worksheet.AutofitColumn(col + 1);
        }

        /// <summary>
        /// Writes hardware information to Excel.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the hardware information.</param>
        /// <param name="hardware">The hardware information.</param>
        /// <param name="headerStyle">The cell (excel) style that is used for header style. Header cells are highlighted depending on this style.</param>
        static void WriteHardwareInfo(IWorkbook workbook, InfoHardware hardware, IStyle headerStyle)
        {
            var worksheet = workbook.Worksheets.Create(Config.SheetNameHardware);

            int hardwareIdStart;
            int widthEnd = 1, row = 1;

            worksheet.SetValueRowCol(Config.Connection, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.ConnectionDeviceType, row, widthEnd);
            worksheet.SetValueRowCol(hardware.DeviceName, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.SerialNumberOfDevice, row, widthEnd);
            worksheet.SetValueRowCol(hardware.DeviceSerial, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.FirmwareVersionOfDevice, row, widthEnd);
            worksheet.SetValueRowCol(hardware.HardwareVersion, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.HardwareComponentS, row, widthEnd);

            // The firmware versions are joined into one cell as key, delimiter and value, with a
            // separator between entries and none before the first. An empty collection gives an
            // empty cell.
            string text = "";
            foreach (var module in hardware.FirmwareVersions)
            {
                if (text.Length > 0)
                    text += Config.InfoConnectionSeparator;
                text += module.Key + Config.DelimiterColonAtSpaces + module.Value;
            }
            worksheet.SetValueRowCol(text, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.InfoConnectionUsbRootHub, row, widthEnd);
            worksheet.SetValueRowCol(hardware.UsbRootHub, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.InfoConnectionVendor, row, widthEnd);
            worksheet.SetValueRowCol(hardware.UsbVendor, row, widthEnd + 1);

            row += 3;
            worksheet.SetValueRowCol(Config.InfoHeadstage, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            worksheet.SetValueRowCol(Config.InfoHeadstageType, row, widthEnd);
            worksheet.SetValueRowCol(hardware.HeadstageInfo.Serial, row, widthEnd + 1);

            row++;
            worksheet.SetValueRowCol(Config.InfoHeadstageLabel, row, widthEnd);
            worksheet.SetValueRowCol(hardware.HeadstageInfo.Label, row, widthEnd + 1);

            row += 3;
            worksheet.SetValueRowCol(Config.InfoHeadstageElectrodes, row, widthEnd);
            worksheet.Range[row, widthEnd].CellStyle = headerStyle;

            row++;
            // Remembers the first table column so that each electrode row restarts there.
            hardwareIdStart = widthEnd;
            worksheet.SetValueRowCol(Config.InfoHeadstageElectrodesName, row, widthEnd++);
            worksheet.SetValueRowCol(Config.InfoHeadstageHardwareId, row, widthEnd++);
            worksheet.SetValueRowCol(Config.InfoHeadstageColumn, row, widthEnd++);
            worksheet.SetValueRowCol(Config.InfoHeadstageRow, row, widthEnd++);

            // Electrode rows follow the enumeration order of the Electrodes dictionary values.
            foreach (var info in hardware.HeadstageInfo.Electrodes.Values)
            {
                widthEnd = hardwareIdStart;

                row++;
                worksheet.SetValueRowCol(info.Name, row, widthEnd++);
                worksheet.SetValueRowCol(info.HardwareID, row, widthEnd++);
                worksheet.SetValueRowCol(info.GridColumn, row, widthEnd++);
                worksheet.SetValueRowCol(info.GridRow, row, widthEnd++);
            }

            // After the table, widthEnd is one past its last column. That range also includes the
            // label and value columns used above.
            for (int i = 1; i <= widthEnd; i++)
                worksheet.AutofitColumn(i);
        }

        /// <summary>
        /// Writes software information to Excel.
        /// </summary>
        /// <param name="workbook">The Excel workbook that takes the software information.</param>
        /// <param name="software">The software information.</param>
        static void WriteSoftwareInfo(IWorkbook workbook, InfoSoftware software)
        {
            // Writes three label and value rows, then autofits both columns.
            var worksheet = workbook.Worksheets.Create(Config.SheetNameSoftware);

            int rowHeader = 1, col = 1;

            worksheet.SetValueRowCol(Config.BetaScreenVersion, rowHeader, col);
            worksheet.SetValueRowCol(software.SoftwareVersion, rowHeader, col + 1);

            rowHeader++;
            worksheet.SetValueRowCol(Config.BetaScreenPlugInVersion, rowHeader, col);
            worksheet.SetValueRowCol(software.PlugInVersion, rowHeader, col + 1);

            rowHeader++;
            worksheet.SetValueRowCol(Config.OSVersion, rowHeader, col);
            worksheet.SetValueRowCol(software.OSVersion, rowHeader, col + 1);

            worksheet.AutofitColumn(col);
            worksheet.AutofitColumn(col + 1);
        }

        /// <summary>
        /// Gets or sets a class indicating the inclusion of certain parameters in the file export.
        /// </summary>
        public class Configuration
        {
            /// <summary>
            /// Gets or sets a value indicating whether or not to export all spikes detected during the recording.
            /// </summary>
            public bool ExportSpikesRaw { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export all bursts detected during the recording.
            /// </summary>
            public bool ExportBurstsRaw { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the amount of detected spikes.
            /// </summary>
            public bool ExportElectrodeSpikeCount { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the amount of detected bursts.
            /// </summary>
            public bool ExportElectrodeBurstCount { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the percentage of spikes following a preceding spike (FOPP).
            /// </summary>
            public bool ExportElectrodeFOPP { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the average burst duration.
            /// </summary>
            public bool ExportElectrodeBurstDuration { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the average inter burst interval.
            /// </summary>
            public bool ExportElectrodeInterBurstInterval { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the average amount of spikes within a burst.
            /// </summary>
            public bool ExportElectrodeSpikesPerBurst { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the amount of detected spikes over all channels in meta electrode.
            /// </summary>
            public bool ExportMetaSpikeCount { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the amount of detected bursts over all channels in meta electrode.
            /// </summary>
            public bool ExportMetaBurstCount { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the percentage of spikes following a preceding spike (FOPP) over all channels in meta electrode.
            /// </summary>
            public bool ExportMetaFOPP { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the average burst duration over all channels in meta electrode.
            /// </summary>
            public bool ExportMetaBurstDuration { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the average inter burst interval over all channels in meta electrode.
            /// </summary>
            public bool ExportMetaInterBurstInterval { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the average amount of spikes per burst over all channels in meta electrode.
            /// </summary>
            public bool ExportMetaSpikesPerBurst { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the experiment log.
            /// </summary>
            public bool ExportLog { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the experiment settings.
            /// </summary>
            public bool ExportSettings { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the lab book.
            /// </summary>
            public bool ExportLabBook { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the hardware information.
            /// </summary>
            public bool ExportHardwareInfo { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether or not to export the software information.
            /// </summary>
            public bool ExportSoftwareInfo { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Configuration"/> class.
            /// </summary>
            public Configuration()
            {
                // All data is exported to Excel as default configuration.

                ExportSpikesRaw = true;
                ExportBurstsRaw = true;

                ExportElectrodeSpikeCount = true;
                ExportElectrodeBurstCount = true;
                ExportElectrodeFOPP = true;
                ExportElectrodeBurstDuration = true;
                ExportElectrodeInterBurstInterval = true;
                ExportElectrodeSpikesPerBurst = true;

                ExportMetaSpikeCount = true;
                ExportMetaBurstCount = true;
                ExportMetaFOPP = true;
                ExportMetaBurstDuration = true;
                ExportMetaInterBurstInterval = true;
                ExportMetaSpikesPerBurst = true;

                ExportLog = true;
                ExportSettings = true;
                ExportLabBook = true;
                ExportHardwareInfo = true;
                ExportSoftwareInfo = true;
            }
        }
    }
}
