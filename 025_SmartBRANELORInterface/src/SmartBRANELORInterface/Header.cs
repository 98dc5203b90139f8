/*
 * Stores the metadata lines that start a text file, each written as "# Label: value". IsHeaderRow
 * is fed one row at a time and copies the value of any recognised label into the private fields.
 * BuildFileHeader writes those same fields back out in a fixed order. Both methods share the
 * fields, so a header read in can be written again unchanged.
 */
using System;
using System.Text;

namespace SmartBRANELORInterface
{
    public class Header
    {
        private string _FileVersion;
        private Guid _BRANELORGuid;
        private string _VideoFilePath;
        private string _ReportType;
        private string _NumberOfEvents;
        private string _EventNamesList;
        private string _NumberOfTrials;

        public string FileVersion
        {
            get { return _FileVersion; }
            set { _FileVersion = value; }
        }

        public Guid BRANELORGuid
        {
            get { return _BRANELORGuid; }
            set { _BRANELORGuid = value; }
        }

        public string VideoFilePath
        {
            get { return _VideoFilePath; }
            set { _VideoFilePath = value; }
        }

        public string ReportType
        { 
            get { return _ReportType; } 
            set { _ReportType = value; } 
        }

        public string NumberOfEvents
        { 
            get { return _NumberOfEvents; } 
            set { _NumberOfEvents = value; } 
        }

        public string EventNamesList
        {
            get { return _EventNamesList; }
            set { _EventNamesList = value; }
        }

        public string NumberOfTrials
        { 
            get { return _NumberOfTrials; } 
            set { _NumberOfTrials = value; } 
        }

        /// <summary>
        /// Returns false only when no known label prefix matches, so a caller can tell header rows
        /// from body rows. For most labels the value is the piece between the first and second
        /// colon, so any text after a second colon is dropped. A matching row with no colon makes
        /// d[1] throw IndexOutOfRangeException.
        /// </summary>
        public bool IsHeaderRow(string fileRow)
        {
            bool retVal = true;

            if (fileRow.StartsWith("# File Version"))
            {
                string[] d = fileRow.Split(':');

                _FileVersion = d[1].Trim();

            }
            else if (fileRow.StartsWith("# BRANELOR Guid"))
            {
                string[] d = fileRow.Split(':');

                // If parsing fails, TryParse resets the field to its default, not the earlier
                // value, and the method still returns true.
                Guid.TryParse(d[1].Trim(), out _BRANELORGuid);
            }
            else if (fileRow.StartsWith("# Video"))
            {
                // Splitting into at most two parts keeps later colons. For example, "# Video:
                // C:\a.avi" yields " C:\a.avi", not " C".
                string[] d = fileRow.Split(new[] { ':' }, 2);

                _VideoFilePath = d[1].Trim();
            }
            else if (fileRow.StartsWith("# Report Type"))
            {
                string[] d = fileRow.Split(':');

                _ReportType = d[1].Trim();
            }
            else if (fileRow.StartsWith("# Number of Events"))
            {
                string[] d = fileRow.Split(':');

                _NumberOfEvents = d[1].Trim();
            }
            else if (fileRow.StartsWith("# Event Names"))
            {
                // Limited to two parts so that event names containing colons stay whole.
                string[] d = fileRow.Split(new[] { ':' }, 2);

                _EventNamesList = d[1].Trim();
            }
            else if (fileRow.StartsWith("# Number of Trials"))
            {
                string[] d = fileRow.Split(':');

                _NumberOfTrials = d[1].Trim();
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Uses the labels and order that IsHeaderRow recognises. A null field becomes an empty
        /// value after its label. The two blank lines mark where the header ends.
        /// </summary>
        public string BuildFileHeader()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("# File Version: " + _FileVersion);
            sb.AppendLine("# BRANELOR Guid: " + _BRANELORGuid);
            sb.AppendLine("# Video: " + _VideoFilePath);
            sb.AppendLine("# Report Type: " + _ReportType);
            sb.AppendLine("# Number of Events: " + _NumberOfEvents);
            sb.AppendLine("# Event Names: " + _EventNamesList);
            sb.AppendLine("# Number of Trials: " + _NumberOfTrials);
            sb.AppendLine();
            sb.AppendLine();

            return sb.ToString();
        }
    }
}
