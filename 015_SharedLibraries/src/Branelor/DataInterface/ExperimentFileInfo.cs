/*
 * Settable container for an experiment file's name, description, date and directory; the empty
 * constructor leaves each at its default.
 */
using System;

namespace Branelor.DataInterface
{
    public class ExperimentFileInfo
    {
        public string FileName { get; set; }

        public string Description { get; set; }

        public DateTime FileDate { get; set; }

        public string FileDirectory { get; set; }

        public ExperimentFileInfo()
        {
        }
    }
}
