/*
 * Bundles the data needed to add an instrument node to a Syncfusion diagram. Its single
 * constructor fills in every property.
 */
using System;
using Syncfusion.Windows.Diagram;

namespace CommonGui
{
    public class AddInstrumentNodeEventArgs
    {
        public String InstrumentNameWithDeviceID { get; private set; }

        public String HeadstageSerialNumber { get; private set; }

        public Guid Guid { get; private set; }

        /// <summary>
        /// LabelTag and Node keep public setters, so a receiver may replace them. The other three
        /// properties cannot change after construction.
        /// </summary>
        public String LabelTag { get; set; }

        public Node Node { get; set; }

        public AddInstrumentNodeEventArgs(Node node, string labelTag, Guid guid, string instrumentNameWithDeviceID, string headstageSerialNumber)
        {
            this.Node = node;
            this.LabelTag = labelTag;
            this.Guid = guid;
            this.InstrumentNameWithDeviceID = instrumentNameWithDeviceID;
            this.HeadstageSerialNumber = headstageSerialNumber;
        }
    }
}
