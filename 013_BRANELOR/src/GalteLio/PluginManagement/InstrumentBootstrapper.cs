/*
 * Locates plugin assemblies next to the executable, composes them with MEF and publishes lookup
 * functions for the instruments they export. GetInstance creates one shared instance. Start must
 * run before anything else: it checks the plugin files, builds the catalog and container, and
 * fills importedInstruments. Only when all of that succeeds does it assign three private methods
 * to InstrumentFactory's delegate properties. Those methods read the metadata of the imported
 * export factories and either validate it with CheckDescription into valid and invalid lists, or
 * create a new instrument instance. Close disposes the catalog and container built during Start.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using CaldaNor;
using static NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations;

namespace GalteLio.PluginManagement
{
  /// <summary>
  /// InstrumentBootstrapper handles the interaction with instruments and plugins
  /// The constructor must receive the currently executing assembly, it is used to locate ".\plugins"
  /// Include this directory in the project root and copy needed plugins to this directory
  /// </summary>
  public class InstrumentBootstrapper
  {
    /// <summary>
    /// Singleton instance
    /// </summary>
    private static InstrumentBootstrapper instance;

    /// <summary>
    /// Imported instruments 
    /// </summary>
    [ImportMany]
    private IEnumerable<ExportFactory<ISolnenorSuiteInstrument, IBranelorExtensionMetadata>> importedInstruments;

    /// <summary>
    /// Holds the executable directory and the required plugin file list; Start checks the files
    /// through it, and the catalog reads the plugin directory from its path.
    /// </summary>
    private PluginAssemblySource pluginAssemblySource;
    /// <summary>
    /// The catalog and container are both assigned in ConfigureCatalogAndContainer and disposed
    /// together in Close.
    /// </summary>
    private AggregateCatalog aggregateCatalog;
    private CompositionContainer container;

    /// <summary>
    /// Reads from the plugin source, so the path is available right after construction, before
    /// Start runs.
    /// </summary>
    public string PluginPath { get { return pluginAssemblySource.BranelorPluginPath; } }

    /// <summary>
    /// Constructor can only be called by a singleton call to GetInstance()
    /// </summary>
    /// <param name="currentlyExecutingAssemblyLocation">is the full path of the executable</param>
    private InstrumentBootstrapper(string currentlyExecutingAssemblyLocation, List<string> requiredPlugInFiles)
    {
      // Only the directory part of the executable path is kept and passed on with the required
      // file list; for example a location ending in \app\Tool.exe yields the ...\app directory.
      pluginAssemblySource = new PluginAssemblySource(Path.GetDirectoryName(currentlyExecutingAssemblyLocation), requiredPlugInFiles);
    }

    /// <summary>
    /// GetInstance creates or returns the singleton instance of InstrumentBootstrapper
    /// </summary>
    /// <param name="assemblyLocation">Must contain full path to the currently executing .exe</param>
    /// <returns></returns>
    public static InstrumentBootstrapper GetInstance(string assemblyLocation, List<string> requiredPlugInFiles = null)
    {
      // The arguments only matter on the first call; later calls return the existing instance and
      // ignore the location and file list they pass.
      if (instance == null)
      {
        instance = new InstrumentBootstrapper(assemblyLocation, requiredPlugInFiles);
      }
      return instance;
    }

    public ResultTuple Start(out string warningMessage)
    {
      warningMessage = null;

      // The plugin file check runs first; if it fails, MEF is never configured and this result is
      // returned unchanged.
      var directoryResult = pluginAssemblySource.CheckBranelorPluginFiles1();

      var result = directoryResult;
      if (result.IsOK())
        result = ConfigureCatalogAndContainer(out warningMessage);

      if (result.IsOK())
      {
        // The delegates are wired only after a successful composition, so a failed Start does not
        // assign InstrumentFactory's properties.
        InstrumentFactory.GetAllInstrumentDescriptions = GetAllInstrumentDescriptions;
        InstrumentFactory.GetAllInstrumentDescriptionsWhere = GetAllInstrumentDescriptionsWhere;
        InstrumentFactory.GetInstrumentInstanceByPredicate = GetInstrumentInstanceByPredicate;
      }
      return result;
    }

    public void Close()
    {
      // Both objects are created in ConfigureCatalogAndContainer, so Close relies on a Start that
      // got past catalog and container creation.
      aggregateCatalog.Dispose();
      container.Dispose();
    }

    static ResultTuple CheckDescription(IBranelorExtensionMetadata description)
    {
      // Each failed check appends its own line ending in \n, so several problems are reported
      // together; for example UniqueName "my tool" with all three version parts 0 gives the
      // space/dash line followed by the two version lines.
      string message = string.Empty;

      if (description.Guid == null)
      {
        message += "Guid not found or invalid";
        message += "\n";
      }

      if (string.IsNullOrEmpty(description.UniqueName))
      {
        message += "UniqueName not found";
        message += "\n";
      }
      else if (description.UniqueName.Contains(" ") || description.UniqueName.Contains("-"))
      {
        message += "UniqueName contains invalid characters space or -";
        message += "\n";
      }

      // The version counts as missing only when all three parts are 0; 0.0.1 and 1.0.0 both pass.
      if(description.VersionMajor == 0 &&
        description.VersionMinor == 0 &&
         description.VersionPatchLevel == 0) 
      {
        message += "Invalid or missing plugin version.\n";
        message += "Attributes VersionMajor, VersionMinor and VersionPatchLevel must be present and at least one != 0";
        message += "\n";
      }
      
      // The category is held as a string, so it is compared against the string form of
      // DeviceCategory.Invalid.
      if (description.DeviceCategory == GetDeviceCategoryString(DeviceCategory.Invalid))
      {
          message += "Invalid device category";
          message += "\n";
      }

      // A non-empty cardinality still fails when ParseCardinalityString maps it to
      // InstrumentCardinality.None.
      if(string.IsNullOrEmpty(description.Cardinality))
      {
        message += "Empty or missing cardinality";
        message += "\n";
      } 
      else if(ParseCardinalityString(description.Cardinality) == InstrumentCardinality.None)
      {
        message += "Invalid cardinality";
        message += "\n";
      }

      ResultTuple resultTuple = ResultTuple.CreateOkTuple();
      // An empty message means every check passed; otherwise the collected text is prefixed with
      // the DisplayName and a colon.
      if (message != string.Empty)
        resultTuple = ResultTuple.CreateFailTuple(description.DisplayName + ": " + message);
      return resultTuple;
    }

    /// <summary>
    /// GetAllInstrumentDescriptions returns all valid and all invalid found intrument descriptions
    /// </summary>
    /// <returns>Returns a tuple containing a list of invalid descriptions with an error string and a list of valid descriptions</returns>
    private Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> GetAllInstrumentDescriptions(bool checkDescription)
    {
      var methodName = nameof(GetAllInstrumentDescriptions);
      Trace.WriteLine(methodName);
      // Returns two empty lists, not null, when composition has not filled the imports or found
      // none.
      if (importedInstruments == null)
      {
        Trace.WriteLine("importedInstruments is null");
        return Tuple.Create(new List<Tuple<string, IBranelorExtensionMetadata>>(), new List<IBranelorExtensionMetadata>());
      }

      if (!importedInstruments.Any())
      {
        Trace.WriteLine("importedInstruments count is 0");
        return Tuple.Create(new List<Tuple<string, IBranelorExtensionMetadata>>(), new List<IBranelorExtensionMetadata>());
      }

      // Only metadata is read here; no instrument instance is created.
      var allInstrumentDescriptions = importedInstruments.Select(e => e.Metadata).ToList();

      Trace.WriteLine("GetAllInstrumentDescriptions after select");
      var validDescriptions = new List<IBranelorExtensionMetadata>();
      var invalidDescriptions = new List<Tuple<string, IBranelorExtensionMetadata>>();
      // Only the first element is tested for null; when it is non-null, each description goes
      // through CheckDescription and lands in exactly one of the two lists.
      if (allInstrumentDescriptions.FirstOrDefault() == null)
      {
        Trace.WriteLine("descriptions are null");
      }
      else
      {
        Trace.WriteLine("description found, write all descriptions");

          foreach (var description in allInstrumentDescriptions)
          {
            var result = CheckDescription(description);
            if (result.IsOK())
            {
              Trace.TraceInformation("valid description added for {0}", description.DisplayName);
              validDescriptions.Add(description);
            }
            else
            {
              Trace.TraceInformation("error description added for {0}", description.DisplayName);
              invalidDescriptions.Add(Tuple.Create(result.Message, description));
            }
          }
      }
      // Item1 pairs each failing description with its error text; Item2 holds the passing ones.
      return Tuple.Create(invalidDescriptions, validDescriptions);
    }

    private Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> GetAllInstrumentDescriptionsWhere(Predicate<IBranelorExtensionMetadata> predicate, bool checkDescription)
    {
      System.Diagnostics.Trace.TraceInformation("calling GetAllInstrumentDescriptionsWhere: {0}", predicate);

      // Always requests the checked split, and the predicate is then applied only to Item2, so
      // descriptions that failed validation are dropped here and never reach the caller's Item1.
      var allInstrumentDescriptions =  GetAllInstrumentDescriptions(true);
      if (allInstrumentDescriptions != null)
      {
        System.Diagnostics.Trace.WriteLine("calling instruments where");
        var filteredInstruments = allInstrumentDescriptions.Item2.Where(e => predicate(e)).ToList();

        var invalidDescriptions = new List<Tuple<string, IBranelorExtensionMetadata>>();

        // When nothing matches, or checkDescription is false, the filtered list is returned with
        // an empty invalid list.
        if (filteredInstruments.FirstOrDefault() == null)
        {
          System.Diagnostics.Trace.TraceInformation("filteredInstruments where are null");
          return Tuple.Create(invalidDescriptions, filteredInstruments.ToList());
        }
        else if(!checkDescription){
          return Tuple.Create(invalidDescriptions, filteredInstruments.ToList());
        }
        else
        {
          var validDescriptions = new List<IBranelorExtensionMetadata>();

          // With checkDescription true, the filtered descriptions are validated again and split
          // the same way as in GetAllInstrumentDescriptions.
          foreach (var description in filteredInstruments)
          {
            var result = CheckDescription(description);
            if (result.IsOK())
            {
              validDescriptions.Add(description);
            }
            else
            {
              invalidDescriptions.Add(Tuple.Create(result.Message, description));
            }
          }

          return Tuple.Create(invalidDescriptions, validDescriptions);
        }
      }

      System.Diagnostics.Trace.WriteLine("allInstrumentDescriptions were null");
      return default;
    }

    /// <summary>
    /// GetInstrumentInstanceByPredicate returns a new instance of type ISolnenorSuiteInstrument
    /// </summary>
    /// <returns>
    /// Returns the first instance found by applying the predicate or null
    /// </returns>
    private Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> GetInstrumentInstanceByPredicate(Predicate<IBranelorExtensionMetadata> predicate)
    {
      // The predicate runs over every import's metadata without CheckDescription, so an instrument
      // whose description failed validation can still be returned; the first match in import order
      // wins.
      var exportFactoryOfInstrument = importedInstruments.Where(e => predicate(e.Metadata)).FirstOrDefault();
      if (exportFactoryOfInstrument != null)
      {
        // CreateExport builds a new part instance from the export factory on each call, so callers
        // get a fresh instrument rather than a shared one.
        return new Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>(exportFactoryOfInstrument.Metadata, exportFactoryOfInstrument.CreateExport().Value);
      }
      return null;
    }

    private ResultTuple ConfigureCatalogAndContainer(out string warningMessage)
    {
      warningMessage = null;
      // MEF configure
      Trace.WriteLine("MEF configure:");
      try
      {
        // SafeDirectoryCatalog reads the plugin directory; its ErrorString is passed back as the
        // warning even when the overall result is OK.
        var configureCatelog =
            new SafeDirectoryCatalog(pluginAssemblySource.BranelorPluginPath);

        warningMessage = configureCatelog.ErrorString;

        aggregateCatalog =
            new AggregateCatalog(configureCatelog);
      }
      catch (BadImageFormatException ex)
      {
        // A BadImageFormatException means a file in the directory is not a loadable .NET assembly,
        // and composition stops with a failure.
        return ResultTuple.CreateFailTuple("Error\n" +
            "Plugin directory must contain only .NET assembly files" + ex.Message);
      }

      try
      {
        // Counting Parts makes the catalog inspect plugin types; a ReflectionTypeLoadException
        // here is only logged, and composition continues.
        System.Diagnostics.Trace.TraceInformation("Aggregate-Catalog Parts: {0}", aggregateCatalog.Parts.Count());
      }
      catch (ReflectionTypeLoadException ex)
      {
        System.Diagnostics.Trace.TraceInformation("Aggregate-Catalog Parts exception: {0}", ex.Message);
      }

      container = new CompositionContainer(aggregateCatalog);

      Trace.TraceInformation("Bootstrap configure " + pluginAssemblySource.BranelorPluginPath);

      var batch = new CompositionBatch();

      // Registers the container itself as an export, so parts can import the CompositionContainer.
      batch.AddExportedValue(container);

      container.Compose(batch);

      try
      {
        // ComposeParts satisfies this object's [ImportMany] field and fills importedInstruments;
        // until it runs, that field is null.
        AttributedModelServices.ComposeParts(container, this);
        System.Diagnostics.Trace.TraceInformation("ComposeParts -> Imported Parts: {0}", importedInstruments.Count());
      }
      catch (ReflectionTypeLoadException ex)
      {
        Trace.WriteLine("ReflectionTypeLoadException during ComposeParts");
        string errors = "Error\n";
        // Each loader exception message gets its own line after the Error header, so the caller
        // receives one failure text listing every loader error.
        foreach (Exception error in ex.LoaderExceptions)
        {
          errors = errors + error.Message;
          errors = errors + "\n";
        }
        return ResultTuple.CreateFailTuple(errors);
      }
      return ResultTuple.CreateOkTuple();
    }

  }
}
