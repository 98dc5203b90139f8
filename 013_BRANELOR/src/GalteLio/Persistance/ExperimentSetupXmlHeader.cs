/*
 * The file header, written by YAXLib as an ExperimentSetup element with Version as an attribute
 * and FileDate in the round-trip "O" format. New headers are Version 2 with FileVersion 1, and the
 * loader also accepts Version 1 with a warning.
 */
using CaldaNor;
using NorneMex.Utilities;
using System;
using YAXLib;

namespace GalteLio.Persistance
{
    [YAXSerializeAs("ExperimentSetup")]
    public class ExperimentSetupXmlHeader
    {
        [YAXAttributeForClass]
        public int Version { get; private set; }
        public string HeaderID { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        public int FileVersion { get; set; }
        [YAXFormat("O")]
        public DateTime FileDate { get; set; }
        public string CultureName { get; set; }

        public ExperimentSetupXmlHeader()
        {
            Version = 2;
            HeaderID = "ExperimentSetup";
            FileVersion = 1;
        }

        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
