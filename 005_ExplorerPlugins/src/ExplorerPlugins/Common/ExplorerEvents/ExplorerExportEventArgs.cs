/*
 * Carries the settings of one export request as event data: an export method, pre and post times,
 * a timeout, a file name and two sets of export event data.
 */
using System;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExplorerExportEventArgs : EventArgs

    {
        public ValreMex.EnExportMethod ExportMethod { get; set; }
        public long PreTime { get; set; }
        public long PostTime { get; set; }
        public long Timeout { get; set; }
        public string FileName { get; set; }
       
        public ExportEventData ExportEventData1 { get; set; }
        public ExportEventData ExportEventData2 { get; set; }

        /// <summary>
        /// FileName is not a constructor parameter, so it stays null until set through its
        /// property.
        /// </summary>
        public ExplorerExportEventArgs(ValreMex.EnExportMethod exportMethod, long preTime, long postTime, long tiemout, ExportEventData exportEventData1, ExportEventData exportEventData2)
        {
            ExportMethod = exportMethod;
            PreTime = preTime;
            PostTime = postTime;
            Timeout = tiemout;
            ExportEventData1 = exportEventData1;
            ExportEventData2 = exportEventData2;
        }
    }
}
