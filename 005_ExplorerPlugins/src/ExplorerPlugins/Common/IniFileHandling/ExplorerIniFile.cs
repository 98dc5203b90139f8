/*
 * Loads and saves two GUI window sizes kept in an Explorer.ini file inside a given folder. The
 * constructor makes the folder when it is missing, opens the file through IniFileHandler and reads
 * both sizes straight away. Callers then change the properties and call SaveGuiToIni to write them
 * back.
 */
using CaldaNor;
using System;
using System.Diagnostics;
using System.IO;

namespace ExplorerPlugins.Common.IniFileHandling
{
    public class ExplorerIniFile
    {
        private readonly IniFileHandler iniFileHandler;

        private const string GuiSection = "GUI";

        public int FileOpenWindowWidth { get; set; }
        public int FileOpenWindowHeight { get; set; }

        public ExplorerIniFile(string iniFilePath)
        {
            string str = Path.Combine(iniFilePath, "Explorer.ini");
            // If the folder cannot be created, only a trace warning is written; construction goes
            // on and the handler is still built on the same path.
            if (!Directory.Exists(iniFilePath))
            {
                try
                {
                    Directory.CreateDirectory(iniFilePath);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Could not create directory " + iniFilePath + " " + ex.Message);
                }
            }

            this.iniFileHandler = new IniFileHandler(str);

            this.DoInitialization();
        }

        private void DoInitialization()
        {
            FileOpenWindowWidth = this.iniFileHandler.GetInt(GuiSection, "FileOpenWindowWidth", 0);
            FileOpenWindowHeight = this.iniFileHandler.GetInt(GuiSection, "FileOpenWindowHeight", 0);
        }

        public void SaveGuiToIni()
        {
            // The GUI section is added first when absent, then both sizes are set, and Save is
            // called only after both writes.
            if (!iniFileHandler.HasSection(GuiSection))
            {
                this.iniFileHandler.AddSection(GuiSection);
            }

            this.iniFileHandler.SetInt(GuiSection, "FileOpenWindowHeight", FileOpenWindowHeight);
            this.iniFileHandler.SetInt(GuiSection, "FileOpenWindowWidth", FileOpenWindowWidth);
            this.iniFileHandler.Save();
        }
    }
}
