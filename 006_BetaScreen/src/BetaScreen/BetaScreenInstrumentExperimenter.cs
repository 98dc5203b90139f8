/*
 * Declares the experimenter-mode variant of the Beta-Screen instrument. It reports whether any
 * headstage's experiment is active and stops those that are, by checking each ControlHeadstage in
 * Controls. It also takes the export folder and the file name base, which it stores in base fields
 * as separate log and result names.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Contracts;
using System.Windows;

namespace BetaScreen
{
  [BranelorExtensionMetadata(
  UniqueName = "BetaScreenInstrumentExperimenter",
  Description = "Screening tool for research into Beta cell activity in islets of Langerhans",
  DisplayName = "Beta-Screen",
  DeviceCategory = "None",
  PaletteCategory = "General",
  Guid = "5426690B-A48C-4C54-8B1A-EFB61940A535",
  OperationMode = "Experimenter",
  VersionMajor = 1, VersionMinor = 0, VersionPatchLevel = 0, VersionBuild = "0",
  ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single",
  BundleName = "Beta-Screen",
  Author = "Example Instruments GmbH",
  Copyright = "(c) 2017 Example Instruments GmbH. All rights reserved.",
  Url = "http://www.instruments.example",
  IconImagePath = "Resources/BetaScreenIcon.png")]
  public class BetaScreenInstrumentExperimenter : BetaScreenInstrumentBase, IInternalProcessFlowInstrument, IDataExportInstrument
  {
    public BetaScreenInstrumentExperimenter() : base(false) { }

    /// <summary>
    /// The message stays empty unless an experiment is Starting or Running, so callers can show it
    /// whenever the result is true.
    /// </summary>
    public bool IsInternalProcessRunning(out string message)
    {
      string s = "";
      bool isExperimentRunning = IsExperimentRunning();
      if (isExperimentRunning)
      {
        s = "The experiment is running.";
      }
      message = s;
      return isExperimentRunning;
    }

    /// <summary>
    /// Only headstages in the Starting or Running state get the StartStopExperiment call, so
    /// experiments that are not active are not touched.
    /// </summary>
    public void StopInternalProcesses()
    {
      if (IsExperimentRunning())
      {
        foreach (ControlHeadstage controlHeadstage in Controls.Values)
        {
          if (controlHeadstage.ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Starting
            || controlHeadstage.ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Running)
          {
            controlHeadstage.ControlExperiment.StartStopExperiment();
          }
        }
      }
    }

    /// <summary>
    /// Returns true at the first headstage whose experiment is Starting or Running, and false when
    /// Controls is empty or none is active.
    /// </summary>
    private bool IsExperimentRunning()
    {
      foreach (ControlHeadstage controlHeadstage in Controls.Values)
      {
        if (controlHeadstage.ControlExperiment.ExperimentState ==
          ControlExperiment.enExperimentState.Starting)
        {
          return true;
        }
        if (controlHeadstage.ControlExperiment.ExperimentState ==
          ControlExperiment.enExperimentState.Running)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The path is stored unchecked, and a null or empty value is accepted.
    /// </summary>
    public void SetExportDataPath(string path)
    {
      exportDataPath = path;
    }

    /// <summary>
    /// For example, "Run1" yields "Run1_Log" and "Run1_Result".
    /// </summary>
    public void SetExportFileNameBase(string fileName)
    {
      logFileName = fileName + "_Log";
      resultFileName = fileName + "_Result";
    }
  }
}
