using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.Persistance;

using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;

using Syncfusion.Windows.Diagram;
using Syncfusion.Windows.Tools.Controls;

using WpfTools.MVVM;

namespace CommonGui
{
  /// <summary>
  /// Base class for the viewmodel of the main windows.
  /// </summary>
  public abstract class MainWindowViewModelBase : ViewModelBase
  {
    #region constants

    /// <summary>
    /// Experiment file extension string.
    /// </summary>
    protected const string ExperimentSetupFileExtension = "mse";

    /// <summary>
    /// Analyzer file extncsion string.
    /// </summary>
    protected const string AnalyzerSetupFileExtension = "msa";

    #endregion

    #region private members

    /// <summary>
    /// Path of the rack files.
    /// </summary>
    protected string rackFilePath;

    /// <summary>
    /// Name of the current rack file
    /// </summary>
    protected string currentRackFileName;

    /// <summary>
    /// The file description for the current rack file.
    /// </summary>
    protected string currentRackFileDescription;

    /// <summary>
    /// The control for instruments.
    /// </summary>
    protected InstrumentControl instrumentControl;

    /// <summary>
    /// The instance which is needed for persisting experiment setups.
    /// </summary>
    protected ExperimentSetupPersistance experimentSetupPersistance;

    /// <summary>
    /// Base class to handle diagram node views.
    /// </summary>
    protected DiagramNodeHandlerBase diagramNodeHandler;

    /// <summary>
    /// The view of diagram with nodes of instruments and connections.
    /// </summary>
    protected DiagramView diagramView;

    /// <summary>
    /// The model of diagram with nodes of instruments and connections.
    /// </summary>
    protected DiagramModel diagramModel;
   
    /// <summary>
    /// Manager for all opened GUIs of the instruments.
    /// </summary>
    protected DockingManager dockingManager;

    /// <summary>
    /// The current theme
    /// </summary>
    protected Theme currentTheme;

    /// <summary>
    /// The size of the dockable campden player window.
    /// </summary>
    protected int CampdenVideoWidth;

    /// <summary>
    /// The size of the dockable campden player window.
    /// </summary>
    protected int CampdenVideoHeight;

    #endregion

    #region public members

    /// <summary>
    /// Gets the command for connector context menu.
    /// </summary>
    public ICommand CmdLineConnectorContextMenuDelete
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the command for node context menu.
    /// </summary>
    public ICommand CmdNodeContextMenuDelete
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the current theme.
    /// </summary>
    public Theme CurrentTheme
    {
      get
      {
        return currentTheme;
      }
      set
      {
        if (currentTheme != value)
        {
          currentTheme = value;
          // CurrentThemeUri is derived from currentTheme, so the binding to the URI has to be told
          // it changed. Setting the same theme raises nothing.
          OnChanged("CurrentThemeUri");
        }
      }
    } 

    /// <summary>
    /// Gets the uri of the current theme.
    /// </summary>
    public string CurrentThemeUri
    {
      get
      {
        switch (currentTheme)
        {
          case Theme.Standard:
            {
              return "StandardTheme.xaml";
            }
          case Theme.RedLight:
            {
              return "RedLightTheme.xaml";
            }
        }

        // Any theme other than Standard and RedLight has no resource file and yields an empty
        // string.
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether data acquisition is running.
    /// </summary>
    public abstract bool IsDataAcquisitionRunning
    {
      get; set;
    }

    #endregion

    #region constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindowViewModelBase"/> class.
    /// </summary>
    public MainWindowViewModelBase()
    {
      // Empty strings let Path.Combine work before a rack file is chosen: Path.Combine("", name)
      // returns name, so the file is resolved against the working directory.
      this.rackFilePath = string.Empty;
      this.currentRackFileName = string.Empty;

      // Both context menu commands run the same delete and are disabled while data acquisition is
      // running.
      this.CmdNodeContextMenuDelete = new ActionCommand((e) => this.DeleteNode(e), (c) => this.CmdNodeContextMenuDelete_CanExecute(c));
      this.CmdLineConnectorContextMenuDelete = new ActionCommand((e) => this.DeleteNode(e), (c) => this.CmdNodeContextMenuDelete_CanExecute(c));
    }

    #endregion

    #region public interface

    /// <summary>
    /// Opens the instrument gui of the specific instrument specified.
    /// </summary>
    /// <param name="cnt">The instrument node content for the instrument to open</param>
    public void OpenInstrumentGui(Tuple<InstrumentNodeContentBase, bool> cnt)
    {
      var instrumentNodeType = cnt.Item1;
      var instrumentUi = GetInstrumentUi(instrumentNodeType);
      // An instrument without a UI opens nothing and its OpenUI is not called.
      if (instrumentUi != null)
      {
        var instrumentName = this.diagramNodeHandler.GetNameForNode(instrumentNodeType);
        // The window is docked and activated first, and only then does the instrument open its UI.
        SetDockingManagerElement(instrumentUi, instrumentName, instrumentNodeType, this.diagramNodeHandler.GetInstrumentForNode(instrumentNodeType), cnt.Item2, instrumentNodeType.InstrumentImage);

        // call openUI and also the undocked version if necessary
        instrumentNodeType.Instrument.OpenUI();
      }
    }

    /// <summary>
    /// Saves the current docking manager
    /// </summary>
    /// <param name="fileNameWithPath">The filename to use for storing the docking manager</param>
    public void SaveDockingManager(string fileNameWithPath)
    {
      var fileName = Path.GetFileName(fileNameWithPath);
      var dir = Path.GetDirectoryName(fileNameWithPath);
      // Path.GetDirectoryName returns null for a root path. Nothing is written then.
      if (dir != null)
      {
        // The full file name, including any extension, is kept before "_dm" is appended. For
        // example, "dir\setup" gives "dir\setup_dm.xml".
        var dmFilename = Path.Combine(dir, fileName + "_dm") + ".xml";
        // Any failure while writing is ignored, and the workspace layout is simply not persisted.
        try
        {
          var xmlWriter = XmlWriter.Create(dmFilename);
          this.dockingManager.SaveDockState(xmlWriter);
          xmlWriter.Close();
        }
        catch (Exception)
        {
          // exception occured, workspace could not be persisted
        }
      }
    }

    /// <summary>
    /// Loads the docking manager from its name
    /// </summary>
    /// <param name="fileNameWithPath">The csfe filename to use for restoring the docking manager</param>
    /// <param name="doLoad">Value indicating whether the docking manager should be laoded</param>
    public void LoadDockingManager(string fileNameWithPath, bool doLoad)
    {
      if (doLoad)
      {
        // The extension is dropped before "_dm" is appended. For example, "dir\setup.mse" is read
        // from "dir\setup_dm.xml".
        var fileName = Path.GetFileNameWithoutExtension(fileNameWithPath);
        var dir = Path.GetDirectoryName(fileNameWithPath);
        fileName += "_dm";
        if (dir != null)
        {
          var dmFilename = Path.Combine(dir, fileName) + ".xml";
          // With no stored layout file, the current docking layout is left as it is.
          if (File.Exists(dmFilename))
          {
            var xmlReader = XmlReader.Create(dmFilename);
            this.dockingManager.LoadDockState(xmlReader);
            xmlReader.Close();
          }
        }
      }
    }

    /// <summary>
    /// Sets the filename and description of the current openend file
    /// </summary>
    /// <param name="fileName">File name (only the base name without extension)</param>
    /// <param name="fileDescription">File description</param>
    public abstract void SetTitle(string fileName, string fileDescription);

    #endregion

    #region protected interface

    /// <summary>
    /// Must return the header string for the windows docking manager
    /// </summary>
    /// <param name="cnt">The content of the instrument</param>
    /// <param name="displayName">The display name of the instrument</param>
    /// <param name="uniqueInstrumentName">The unique name of the instrument</param>
    /// <param name="instrument">The instrument instance</param>
    /// <returns>The header string for the windows docking manager</returns>
    protected abstract string GetDockingManagerHeaderString(
      InstrumentNodeContentBase cnt,
      string displayName,
      string uniqueInstrumentName,
      InstrumentBase instrument);

    /// <summary>
    /// writes experimentsetup or analyzersetup xml file
    /// </summary>
    /// <param name="description">The descritpion of the setup</param>
    /// <param name="fileExtension">The file extensin of the setup file</param>
    /// <returns>Value indicating whether the setup already existed or not</returns>
    protected bool WriteSetupXmlFile(string description, string fileExtension)
    {
      try
      {
        // write 2 files, an mse and a png (which is a screenshot of diagramview)
        var msFileName = this.currentRackFileName + "." + fileExtension;
        var pngFileName = this.currentRackFileName + ".png";

        // Only the bare file name, without the rack path, goes into the setup document.
        var setup = this.experimentSetupPersistance.CreateXDocumentFromExperiment(Path.GetFileName(msFileName), description, this.instrumentControl, this.diagramNodeHandler.ExperimentDiagramSettingsFromNodes());

        var msFileNameWithpath = Path.Combine(this.rackFilePath, msFileName);
        ExperimentSetupPersistance.WriteXmlToFile(setup, msFileNameWithpath);

        var pngFileNameWithpath = Path.Combine(this.rackFilePath, pngFileName);
        // The screenshot is never smaller than 800 in either direction. For example, a 600 x 1200
        // page is saved as 800 x 1200.
        var pngWidth = Math.Max(this.diagramView.Page.ActualWidth, 800);
        var pngHeight = Math.Max(this.diagramView.Page.ActualHeight, 800);
        var rect = new Rect(0, 0, pngWidth, pngHeight);
        this.diagramView.Save(pngFileNameWithpath, rect);
        // True means both files were written. On any exception the message is shown and false is
        // returned, and the png may be missing if only the xml was written.
        return true;
      }
      catch (Exception ex)
      {
        WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Creates the data ports for new nodes of the diagram view.
    /// </summary>
    /// <param name="node">The node to add the ports to</param>
    /// <param name="instrument">The object which provides all instrument specific ports</param>
    protected void CreateDataPorts(Node node, ISolnenorSuiteInstrument instrument)
    {
      var ports = node.Ports;
      // Clearing first makes the method repeatable for the same node without duplicating ports.
      ports.Clear();

      // dynamic port position
      // starting points
      double dynamicPortPosX = 15;   // Margin on left
      double dynamicPortPosY = 0;    // Header size
      double dynamicPortSpacing = 24;  // One row

      // create input data ports
      var inportPositionX = dynamicPortPosX;
      var inportPositionY = dynamicPortPosY;

      // Input ports run left to right along the top, 24 apart from X = 15. For example, two data
      // ports at 15 and 39 put the trigger port at 63.
      inportPositionX = this.CreateDataInPortsFromInstrument(
        node,
        instrument,
        inportPositionX,
        inportPositionY,
        dynamicPortSpacing);

      // special case of trigger input ports
      inportPositionX = CreateTriggerInPortsFromInstrument(node, instrument, inportPositionX, inportPositionY, dynamicPortSpacing);

      // go back to left side (same initial X coordinate)
      inportPositionX = dynamicPortPosX;

      // then create the output ports
      this.CreateDataOutPortsFromInstrument(
        node,
        instrument,
        inportPositionX,
        inportPositionY,
        dynamicPortSpacing);
    }

    /// <summary>
    /// Creates the trigger input port for a node
    /// </summary>
    /// <param name="node">The node to create the trigger input port for</param>
    /// <param name="instrument">The instrument which provides the trigger in port</param>
    /// <param name="inportPositionX">The x position for the ports</param>
    /// <param name="inportPositionY">The y position for the ports</param>
    /// <param name="dynamicPortSpacing">The space in between ports</param>
    /// <returns>The new x position after adding the trigger input port</returns>
    private double CreateTriggerInPortsFromInstrument(
      Node node,
      ISolnenorSuiteInstrument instrument,
      double inportPositionX,
      double inportPositionY,
      double dynamicPortSpacing)
    {
      var triggerPort = instrument.Ports.GetTriggerInPort();
      // This loop runs at most once because triggerPort is set to null inside it, so a node gets
      // at most one trigger port.
      while (triggerPort != null)
      {
        var cp = CreateConnectionPort(triggerPort);
        cp.Left = inportPositionX;
        cp.Top = inportPositionY;
        cp.Node = node;
        cp.Style = Application.Current.FindResource("InputPortTrigger") as Style;

        node.Ports.Add(cp);
        inportPositionX += dynamicPortSpacing;
        triggerPort = null;
      }

      return inportPositionX;
    }

    /// <summary>
    /// Creates the data output ports for a specific node.
    /// </summary>
    /// <param name="node">The node to add the ports to</param>
    /// <param name="instrument">The object which provides all instrument specific ports</param>
    /// <param name="inportPositionX">The x position for the ports</param>
    /// <param name="inportPositionY">The y position for the ports</param>
    /// <param name="dynamicPortSpacing">The space in between ports</param>
    private void CreateDataOutPortsFromInstrument(
      Node node,
      ISolnenorSuiteInstrument instrument,
      double inportPositionX,
      double inportPositionY,
      double dynamicPortSpacing)
    {
      // create output data ports
      foreach (var daqDataOutPort in instrument.Ports.GetDataOutPorts())
      {
        var cp = CreateConnectionPort(daqDataOutPort);
        cp.Left = inportPositionX;
        // Output ports sit at the bottom edge: with Y = 0 this is node.Height, mirroring the input
        // row along the top.
        cp.Top = node.Height - inportPositionY;
        cp.Node = node;
        cp.ToolTip = daqDataOutPort.Description;

        // Branch order matters: each specific Analog case has to come before the plain Analog case
        // further down, or it would never be reached.
        if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1DigitalIo)
        {
          // digital input
          cp.Style = Application.Current.FindResource("OutputPortDigital") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1Impedance)
        {
          // Impedance ports share the digital style but stay visible and keep their slot.
          cp.Style = Application.Current.FindResource("OutputPortDigital") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Analog
                && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Accelerometer)
        {
          // analog input
          cp.Style = Application.Current.FindResource("OutputPortAccelerometer") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Analog
                && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Gyroscope)
        {
          // analog input
          cp.Style = Application.Current.FindResource("OutputPortGyroscope") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Analog
                 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.OptoStim)
        {
          // analog input
          cp.Style = Application.Current.FindResource("OutputPortOptoStim") as Style;
          // A collapsed port takes no slot: X is stepped back here and forward again after the
          // add, so the next port lands where this one would have been.
          cp.Visibility = Visibility.Collapsed;
          inportPositionX -= dynamicPortSpacing;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Analog)
        {
          // analog input
          cp.Style = Application.Current.FindResource("OutputPortAuxiliary") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1Diagnostic)
        {
          cp.Style = Application.Current.FindResource("OutputPortDigital") as Style;
          // Collapsed and removed from the row, the same way as the OptoStim case.
          cp.Visibility = Visibility.Collapsed;
          inportPositionX -= dynamicPortSpacing;
        } 
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1Sterg)
        {
          cp.Style = Application.Current.FindResource("OutputPortDigital") as Style;
          cp.Visibility = Visibility.Collapsed;
          inportPositionX -= dynamicPortSpacing;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1Quality)
        {
          cp.Style = Application.Current.FindResource("OutputPortQuality") as Style;
          cp.Visibility = Visibility.Collapsed;
          inportPositionX -= dynamicPortSpacing;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataOutPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1TsbiElectrodeQuality)
        {
          cp.Style = Application.Current.FindResource("OutputPortTbsiQuality") as Style;
          cp.Visibility = Visibility.Collapsed;
          inportPositionX -= dynamicPortSpacing;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Event)
        {
          cp.Style = Application.Current.FindResource("OutputPortTriggerEvents") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Spike)
        {
          cp.Style = Application.Current.FindResource("OutputPortSpikeTimestamps") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Segment)
        {
          cp.Style = Application.Current.FindResource("OutputPortSpikeCutouts") as Style;
        }
        else if (daqDataOutPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Sweep)
        {
          cp.Style = Application.Current.FindResource("OutputPortSweeps") as Style;
        }
        else
        {
          cp.Style = Application.Current.FindResource("OutputPort") as Style;
        }

        node.Ports.Add(cp);
        inportPositionX += dynamicPortSpacing;
      }
    }

    /// <summary>
    /// Creates the data input ports for a specific node.
    /// </summary>
    /// <param name="node">The node to add the ports to</param>
    /// <param name="instrument">The object which provides all instrument specific ports</param>
    /// <param name="inportPositionX">The x position for the ports</param>
    /// <param name="inportPositionY">The y position for the ports</param>
    /// <param name="dynamicPortSpacing">The space in between ports</param>
    /// <returns>The new x position after adding the data input ports</returns>
    private double CreateDataInPortsFromInstrument(
      Node node,
      ISolnenorSuiteInstrument instrument,
      double inportPositionX,
      double inportPositionY,
      double dynamicPortSpacing)
    {
      foreach (var daqDataInPort in instrument.Ports.GetDataInPorts())
      {
        var cp = CreateConnectionPort(daqDataInPort);
        cp.Left = inportPositionX;
        cp.Top = inportPositionY;
        cp.Node = node;

        if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1 && daqDataInPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1DigitalIo)
        {
          cp.Style = Application.Current.FindResource("InputPortDigital") as Style;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Analog)
        {
          // analog input
          cp.Style = Application.Current.FindResource("InputPortAuxiliary") as Style;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataInPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1Diagnostic)
        {
          cp.Style = Application.Current.FindResource("InputPortDigital") as Style;
          // Unlike the collapsed output ports, a hidden input port still takes its slot, because X
          // advances for it after the add.
          cp.Visibility = Visibility.Hidden;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Nx1
                 && daqDataInPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Nx1Sterg)
        {
          // Same as the diagnostic case: hidden, but still taking a slot in the row.
          cp.Style = Application.Current.FindResource("InputPortDigital") as Style;
          cp.Visibility = Visibility.Hidden;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Spike)
        {
          cp.Style = Application.Current.FindResource("InputPortSpikeTimestamps") as Style;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Segment)
        {
          cp.Style = Application.Current.FindResource("InputPortSpikeCutouts") as Style;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.Sweep)
        {
          cp.Style = Application.Current.FindResource("InputPortSweeps") as Style;
        }
        else if (daqDataInPort.ID.StreamType == NorneMex.Core.Streams.EnStreamType.NotSpecified)
        {
          // A NotSpecified port is centred horizontally on the node, whatever X it was given, but
          // X still advances for the next port.
          cp.Left = node.Width / 2;
          cp.Style = Application.Current.FindResource("InputPortGeneric") as Style;
        }
        else
        {
          cp.Style = Application.Current.FindResource("InputPort") as Style;
        }

        node.Ports.Add(cp);
        inportPositionX += dynamicPortSpacing;
      }

      return inportPositionX;
    }

    /// <summary>
    /// Creates the synchonization ports for a specific node.
    /// </summary>
    /// <param name="node">The node to add the ports to</param>
    /// <param name="instrument">The object which provides all instrument specific ports</param>
    protected void CreateSyncPorts(Node node, ISolnenorSuiteInstrument instrument)
    {
      // dynamic port position
      // starting points
      double dynamicPortPosX = 40;   // Margin on left
      double dynamicPortPosY = 0;    // Header size
      double dynamicPortSpacing = 30;  // One row

      double inportPositionX = dynamicPortPosX;
      double inportPositionY = dynamicPortPosY;

      // create the input sync ports, then the output sync ports
      CreateSyncInPortsFromInstrument(node, instrument, inportPositionX, inportPositionY, dynamicPortSpacing);
      CreateSyncOutPortsFromInstrument(node, instrument, inportPositionX, inportPositionY, dynamicPortSpacing);
    }

    /// <summary>
    /// Creates the synchroniasation output ports for a specific node.
    /// </summary>
    /// <param name="node">The node to add the ports to</param>
    /// <param name="instrument">The object which provides all instrument specific ports</param>
    /// <param name="inportPositionX">The x position for the ports</param>
    /// <param name="inportPositionY">The y position for the ports</param>
    /// <param name="dynamicPortSpacing">The space in between ports</param>
    private void CreateSyncOutPortsFromInstrument(
      Node node,
      ISolnenorSuiteInstrument instrument,
      double inportPositionX,
      double inportPositionY,
      double dynamicPortSpacing)
    {
      // create output sync ports
      foreach (var syncOutPort in instrument.SyncPorts.GetSyncOutPorts())
      {
        var cp = CreateSyncPort(syncOutPort.SyncPortID);
        cp.Left = node.Width;
        cp.Top = node.Height / 2;
        cp.Node = node;
        cp.Style = Application.Current.FindResource("SyncOutputPort") as Style;

        // Hide sync ports which are not used at the moment
        if (instrument.ID.UniqueName.Equals("SweepExplorer"))
        {
          cp.Visibility = Visibility.Collapsed;
        }

        node.Ports.Add(cp);
      }
    }

    /// <summary>
    /// Creates the syncronisation input ports for a specific node.
    /// </summary>
    /// <param name="node">The node to add the ports to</param>
    /// <param name="instrument">The object which provides all instrument specific ports</param>
    /// <param name="inportPositionX">The x position for the ports</param>
    /// <param name="inportPositionY">The y position for the ports</param>
    /// <param name="dynamicPortSpacing">The space in between ports</param>
    private void CreateSyncInPortsFromInstrument(
      Node node,
      ISolnenorSuiteInstrument instrument,
      double inportPositionX,
      double inportPositionY,
      double dynamicPortSpacing)
    {
      // create input sync ports
      foreach (var syncInPort in instrument.SyncPorts.GetSyncInPorts())
      {
        // Every sync input port is placed at (0, Height / 2) and every sync output port at (Width,
        // Height / 2), so several ports of one direction stack on the same point.
        var cp = CreateSyncPort(syncInPort.SyncPortID);
        cp.Left = 0;
        cp.Top = node.Height / 2;
        cp.Node = node;
        cp.Style = Application.Current.FindResource("SyncInputPort") as Style;

        // Hide sync ports which are not used at the moment
        if (instrument.ID.UniqueName.Equals("OfflineSweepAnalyzer"))
        {
          cp.Visibility = Visibility.Collapsed;
        }

        node.Ports.Add(cp);
      }
    }

    /// <summary>
    /// Creates a port used for synchronization.
    /// </summary>
    /// <param name="syncPortID">The id of the synchronization port</param>
    /// <returns>The port for the id</returns>
    private ConnectionPort CreateSyncPort(NorneMex.Core.Ports.SyncPortID syncPortID)
    {
      var cp = new ConnectionPort();
      cp.MouseEnter += CnPort_MouseEnter;
      cp.MouseLeave += CnPort_MouseLeave;
      // Ports belong to the node and cannot be deleted on their own in the diagram.
      cp.AllowDelete = false;
      // The Tag holds a SyncPortID here and a Port.ID for data ports, so code reading the Tag can
      // tell the two kinds apart by type.
      cp.Tag = syncPortID;
      
      return cp;
    }

    /// <summary>
    /// Creates a standard connection port for a specific port from an instrument.
    /// </summary>
    /// <param name="port">The port to create the connection port for</param>
    /// <returns>The connection port for the specific port</returns>
    private ConnectionPort CreateConnectionPort(NorneMex.Core.Ports.Port port)
    {
      var cp = new ConnectionPort();
      cp.MouseEnter += CnPort_MouseEnter;
      cp.MouseLeave += CnPort_MouseLeave;
      cp.AllowDelete = false;

      // add the tag which identifies the port
      cp.Tag = port.ID;
      return cp;
    }

    /// <summary>
    /// Handles event, when mouse leaves a port, can switch off the connection drawing.
    /// </summary>
    /// <param name="sender">Object that invoked event</param>
    /// <param name="e">Event argument</param>
    private void CnPort_MouseLeave(object sender, MouseEventArgs e)
    {
      // turn off drawing of connections
      diagramView.EnableConnection = false;
      // Leaving any port also switches the drawing tools off, not only connection drawing.
      diagramView.EnableDrawingTools = false;
    }

    /// <summary>
    /// Handels event when port has a mouse enter, switches on connection drawing.
    /// </summary>
    /// <param name="sender">Object that invoked event</param>
    /// <param name="e">Event argument</param>
    private void CnPort_MouseEnter(object sender, MouseEventArgs e)
    {
      // While acquisition runs, connection drawing stays off, so no new connections can be drawn
      // from a port.
      if (IsDataAcquisitionRunning)
      {
        // ignore the mouse over event
        e.Handled = true;
        return;
      }

      diagramView.EnableConnection = true;
    }

    /// <summary>
    /// Clears all ports of the specific node so that new port can be added.
    /// </summary>
    /// <param name="node">The Node which ports should be cleared</param>
    public void ClearDataPorts(Node node)
    {
      node.Ports.Clear();
    }

    /// <summary>
    /// Sets the new filename and description of the rack file
    /// </summary>
    /// <param name="filenameFromDialog">The filenames to set (0: Filename, 1: Description)</param>
    /// <param name="extensionString">The extension of the file</param>
    /// <returns>Value of true if the filename and description should be kept, false otherwise</returns>
    protected bool SetNewFilename(Tuple<string, string> filenameFromDialog, string extensionString)
    {
      // The extension is appended after Path.Combine. For example, "rack" with "mse" checks
      // rackFilePath\rack.mse.
      if (!File.Exists(Path.Combine(this.rackFilePath, filenameFromDialog.Item1) + "." + extensionString))
      {
        SetTitle(filenameFromDialog.Item1, filenameFromDialog.Item2);
      }
      else
      {
        // If the user declines overwriting, the title is left unchanged and false tells the caller
        // not to save.
        if (MessageBox.Show("File already exists. Do you want to overwrite the file?", "Save File", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          SetTitle(filenameFromDialog.Item1, filenameFromDialog.Item2);
        }
        else
        {
          return false;
        }
      }

      return true;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Places the gui of an instrument in the docking manager and activates it.
    /// </summary>
    /// <param name="instrumentUi">The gui of the instrument</param>
    /// <param name="instrumentName">The name of the gui element</param>
    /// <param name="cnt">The content of the instrument node</param>
    /// <param name="instrument">The instrument instance</param>
    /// <param name="openFloating">Value indicating whether the gui should be opened as floating window</param>
    /// <param name="instrumentImage">The image of the instrument</param>
    private void SetDockingManagerElement(
      FrameworkElement instrumentUi,
      string instrumentName,
      InstrumentNodeContentBase cnt,
      InstrumentBase instrument,
      bool openFloating,
      ImageSource instrumentImage)
    {
      // A missing UI leaves the docking manager untouched and IsInstrumentWindowOpen unchanged.
      if (instrumentUi == null)
      {
        return;
      }

      instrumentUi.Name = instrumentName;
      instrumentUi.Tag = instrument;
      DockingManager.SetDockAbility(instrumentUi, DockAbility.All);

      // check whether the gui of this instrument is already in the docking manager
      var isAlreadyDocked = false;
      foreach (FrameworkElement child in this.dockingManager.Children)
      {
        var dockedInstrument = child.Tag as InstrumentBase;
        if (dockedInstrument != null && dockedInstrument.ID.Equals(instrument.ID))
        {
          isAlreadyDocked = true;
          break;
        }
      }

      // The first window added beside a single existing child docks to its right. Every later one
      // is tabbed onto the second child. A window that is already docked keeps its placement.
      if (this.dockingManager.Children.Count == 1)
      {
        if (!isAlreadyDocked)
        {
          DockingManager.SetTargetNameInDockedMode(instrumentUi, this.dockingManager.Children[0].Name);
          DockingManager.SetSideInDockedMode(instrumentUi, DockSide.Right);
        }
      }
      else if (this.dockingManager.Children.Count > 1 && !isAlreadyDocked)
      {
        DockingManager.SetTargetNameInDockedMode(instrumentUi, this.dockingManager.Children[1].Name);
        DockingManager.SetSideInDockedMode(instrumentUi, DockSide.Tabbed);
      }

      // This instrument always floats, whatever openFloating says, sized from the Campden fields
      // plus 20 and 40. For example, 640 x 480 gives 660 x 520.
      if (cnt.UniqueName == "ZalveZa")
      {
        DockingManager.SetState(instrumentUi, DockState.Float);
        DockingManager.SetDesiredWidthInFloatingMode(instrumentUi, this.CampdenVideoWidth + 20);
        DockingManager.SetDesiredClientHeightInFloatMode(instrumentUi, this.CampdenVideoHeight + 40);
        DockingManager.SetZorderInFloatMode(instrumentUi, 1);
        DockingManager.SetEnableInteropCompatibility(instrumentUi, true);
      }
      else if (openFloating)
      {
        DockingManager.SetDesiredWidthInFloatingMode(instrumentUi, 1000);
        DockingManager.SetDesiredHeightInFloatingMode(instrumentUi, 800);
        DockingManager.SetState(instrumentUi, DockState.Float);

        // open the floating window on the second screen if there is one
        if (SystemParameters.VirtualScreenWidth > SystemParameters.PrimaryScreenWidth)
        {
          DockingManager.SetFloatingWindowRect(instrumentUi, new Rect(SystemParameters.PrimaryScreenWidth, 0, 1000, 800));
        }
      }
      else
      {
        DockingManager.SetState(instrumentUi, DockState.Dock);
      }

      DockingManager.SetCanFloatMaximize(instrumentUi, true);
      var header = GetDockingManagerHeaderString(cnt, cnt.DisplayName, cnt.UniqueName, instrument);
      DockingManager.SetHeader(instrumentUi, header);

      // The docked width is a fifth of the main window in the analyzer and a tenth otherwise. For
      // example, 1600 gives 320 or 160.
      if (Application.Current.MainWindow.Name == "AnalyzerMainWindow")
      {
        DockingManager.SetDesiredWidthInDockedMode(instrumentUi, Application.Current.MainWindow.ActualWidth / 5);
      }
      else
      {
        DockingManager.SetDesiredWidthInDockedMode(instrumentUi, Application.Current.MainWindow.ActualWidth / 10);
      }

      // Adding an already docked UI again is skipped. If the docking manager refuses the add, only
      // a trace warning is written and activation below still runs.
      if (!isAlreadyDocked)
      {
        try
        {
          this.dockingManager.Children.Add(instrumentUi);
        }
        catch (InvalidOperationException ex)
        {
          Trace.TraceWarning("Could not load UI into docking manager:" + ex.Message);
        }
      }

      // This runs for new and already docked windows alike, so reopening an instrument brings its
      // window forward and marks it open.
      this.dockingManager.ActiveWindow = instrumentUi;
      DockingManager.SelectTab(instrumentUi);
      instrument.Settings.IsInstrumentWindowOpen = true;
    }

    /// <summary>
    /// Gets the gui of the instrument of a node.
    /// </summary>
    /// <param name="cnt">The content of the instrument node</param>
    /// <returns>The gui of the instrument</returns>
    private FrameworkElement GetInstrumentUi(InstrumentNodeContentBase cnt)
    {
      return cnt.InstrumentUI;
    }

    /// <summary>
    /// Determines whether the delete command of the context menus can be executed.
    /// </summary>
    /// <param name="parameter">The command parameter</param>
    /// <returns>True if no data acquisition is running</returns>
    private bool CmdNodeContextMenuDelete_CanExecute(object parameter)
    {
      // This is re-evaluated by the command system, so the delete entries turn back on once
      // acquisition stops.
      return !IsDataAcquisitionRunning;
    }

    /// <summary>
    /// Deletes the selected elements of the diagram.
    /// </summary>
    /// <param name="parameter">The command parameter</param>
    private void DeleteNode(object parameter)
    {
      // The command parameter is ignored, and whatever is selected on the page is deleted.
      DiagramCommandManager.Delete.Execute(this.diagramView.Page, this.diagramView);
    }

    #endregion
  }
}
