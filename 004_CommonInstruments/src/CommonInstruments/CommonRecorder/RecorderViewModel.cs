using GalteLio.Persistance;

using System;

using WpfTools.MVVM;
using CaldaNor;

namespace CommonInstruments.CommonRecorder
{
    using StreamInfoControl;
    using NorneMex.Core.Instruments.TriggerHandling;

    /// <summary>
    /// The ViewModel for the common Recorder
    /// </summary>
    public class RecorderViewModel : ViewModelBase
    {
        // Members
        // The recorder
        //
        readonly RecorderBase recorder;

        // The settings
        //
        readonly RecorderSettings settings;

        string userDefinedInstrumentName;

        bool isMultiwell;

        bool isDataAcquisitionRunning;

        bool isRecorderEnabled;
        bool isTriggerSelectionAllowed = true;
        bool isStartStopTriggerEnabled = true;

        bool isTestMode;

        /// <summary>
        /// The sub-ViewModel for the stream info controls
        /// </summary>
        public StreamInfoCtrlViewModel StreamInfoCtrlViewModel { get; private set; }

        /// <summary>
        /// The sub-ViewModel for the trigger controls
        /// </summary>
        public RecorderTriggerSetupViewModel TriggerSetupViewModel { get; set; }

        /// <summary>
        /// User defined name of the recorder (full)
        /// </summary>
        public string UserDefinedInstrumentName
        {
            // Falls back to "Recorder" while no name is set, so the view and the shortened name
            // never see null.
            get { return userDefinedInstrumentName ?? "Recorder"; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                // The shortened name is derived from the full one, so both bindings have to be
                // refreshed together.
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }
        }

        /// <summary>
        /// The user-defined name of the recorder (shortened)
        /// </summary>
        public string ShortenedUserDefinedInstrumentName
        {
            // Built from the getter above, so the fallback name is used when nothing is set; the
            // limit of 16 keeps the display short.
            get { return UserDefinedInstrumentName.Truncate(16); }
        }

        /// <summary>
        /// Switch for the test mode
        /// </summary>
        public bool IsTestMode
        {
            get { return isTestMode; }
            set
            {
                isTestMode = value;
                OnChanged(nameof(IsTestMode));
            }
        }
        /// <summary>
        /// Visibility of StartStopTrigger Controls
        /// </summary>
        public bool StartStopTriggerConfigVisible { get; set; }

        /// <summary>
        /// Gets or sets the path to the data files
        /// </summary>
        public string PathToDataFiles
        {
            get
            {
                return settings.PathToDataFiles;
            }
            set
            {
                settings.PathToDataFiles = value;
                OnChanged(nameof(PathToDataFiles));
            }
        }
        /// <summary>
        /// Gets the shortened path to the data files
        /// </summary>
        public string ShortenedPathToDataFiles
        {
            get
            {
                // The setter of PathToDataFiles does not raise this property;
                // PathToDataFilesChanged does.
                return StringTools.ShortenPathname(settings.PathToDataFiles, 60);
            }
        }

        /// <summary>
        /// Gets or sets the current file name prefix
        /// </summary>
        public EnFilenamePrefixSuffix Prefix
        {
            get
            {
                return settings.Prefix;
            }
            set
            {
                settings.Prefix = value;
                // The composed file name depends on the prefix, so it is rebuilt before
                // ActualDataFile is raised. Prefix itself raises no notification.
                settings.CreateActualFileName();

                OnChanged(nameof(ActualDataFile));
            }
        }

        /// <summary>
        /// Gets or sets the current file name suffix
        /// </summary>
        public EnFilenamePrefixSuffix Suffix
        {
            get
            {
                return settings.Suffix;
            }
            set
            {
                settings.Suffix = value;
                // Rebuild before notifying, as for Prefix.
                settings.CreateActualFileName();
                OnChanged(nameof(ActualDataFile));
            }
        }

        /// <summary>
        /// Gets or sets the base file name
        /// </summary>
        public string BaseFileName
        {
            get { return settings.BaseFileName; }
            set
            {
                // A null or empty base name is rejected before the settings are touched, so the
                // previous name and actual file name stay in place.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ApplicationException("File name must not be empty");
                }

                settings.BaseFileName = value;
                // Rebuild first, so the ActualDataFile notification below reads the new name.
                settings.CreateActualFileName();

                OnChanged(nameof(ActualDataFile));

                OnChanged(nameof(BaseFileName));

            }
        }

        /// <summary>
        /// Gets or sets subtract first time stamp
        /// </summary>
        public bool SubtractFirstTimeStamp
        {
            get { return settings.SubtractFirstTimeStamp; }
            set
            {
                settings.SubtractFirstTimeStamp = value;
                OnChanged(nameof(SubtractFirstTimeStamp));
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return settings.FileDescription; }
            set
            {
                settings.FileDescription = value;
            }
        }

        /// <summary>
        /// Gets the actual name of the data file
        /// </summary>
        public string ActualDataFile
        {
            get { return settings.ActualFileName; }
        }

        /// <summary>
        /// Gets or sets, if the stream shall be serialized into on file
        /// </summary>
        public bool AllInOneFile
        {
            get
            {
                return settings.AllInOneFile;
            }
            set
            {
                settings.AllInOneFile = value;
            }
        }

        /// <summary>
        /// Is true, if the user is allowed to change the selection of the trigger stream.
        /// </summary>
        public bool IsTriggerSelectionAllowed
        {
            get { return isTriggerSelectionAllowed; }
            set
            {
                isTriggerSelectionAllowed = value;
                // IsStartStopTriggerEnabled reads this flag, so its binding is refreshed; this
                // property raises no notification of its own.
                OnChanged(nameof(IsStartStopTriggerEnabled));
            }
        }

        /// <summary>
        /// Is true, if the user is allowed to change settings, the data file etc.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The recorder user controls should be enabled if data acquisition stopped, or if the recorder is disabled. This means
        /// </para>
        /// <para>
        /// <code>IsUserInterfaceEnabled = !IsDataAcquisitionRunning || !IsRecorderEnabled;</code>
        /// </para>
        /// </remarks>
        public bool IsUserInterfaceEnabled
        {
            get
            {
                // Example: running and enabled gives false; running with the recorder disabled
                // gives true. Both inputs raise this property when they change.
                return !IsDataAcquisitionRunning || !IsRecorderEnabled;
            }
        }

        /// <summary>
        /// Multiwell recorder?
        /// </summary>
        public bool IsMultiwell
        {
            get { return isMultiwell; }
            set
            {
                isMultiwell = value;
                OnChanged(nameof(IsMultiwell));
            }
        }

        /// <summary>
        /// Indicates if the data acquisition is running
        /// </summary>
        public bool IsDataAcquisitionRunning
        {
            get { return isDataAcquisitionRunning; }
            set
            {
                isDataAcquisitionRunning = value;
                OnChanged(nameof(IsDataAcquisitionRunning));
                // Both derived properties read this flag, so they are refreshed with it.
                OnChanged(nameof(IsStartStopTriggerEnabled));
                OnChanged(nameof(IsUserInterfaceEnabled));
            }
        }

        /// <summary>
        /// Indicates if the recorded stream is enabled
        /// </summary>
        public bool IsRecorderEnabled
        {
            get { return isRecorderEnabled; }
            set
            {
                isRecorderEnabled = value;
                OnChanged(nameof(IsRecorderEnabled));
                OnChanged(nameof(IsUserInterfaceEnabled));
            }
        }

        /// <summary>
        /// Is true, when the Start/Stop trigger button is enabled
        /// </summary>
        public bool IsStartStopTriggerEnabled
        {
            get
            {
                // All three conditions must hold: selection allowed, own flag set and acquisition
                // not running. Any one failing disables the button.
                if (IsTriggerSelectionAllowed && isStartStopTriggerEnabled)
                {
                    return !isDataAcquisitionRunning;
                }

                return false;
            }
            set
            {
                isStartStopTriggerEnabled = value;

                OnChanged(nameof(IsStartStopTriggerEnabled));
            }
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public RecorderViewModel()
        {
            // This constructor creates its own settings and leaves the recorder field unset;
            // IsMultiwell defaults to true only here.
            settings = new RecorderSettings();
            IsMultiwell = true;

            StreamInfoCtrlViewModel = new StreamInfoCtrlViewModel();
            StreamInfoCtrlViewModel.EvtTriggerConfigChanged += (e) => recorder.HandleTriggerConfigChange(e);

            TriggerSetupViewModel = new RecorderTriggerSetupViewModel(new TriggerSetup(), null);
            StartStopTriggerConfigVisible = true;
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public RecorderViewModel(RecorderBase recorder)
        {
            this.recorder = recorder;
            settings = recorder.RecorderSettings;
            StreamInfoCtrlViewModel = new StreamInfoControl.StreamInfoCtrlViewModel(recorder);
            // Assigning through the setter rebuilds the actual file name and raises ActualDataFile
            // as part of construction.
            Prefix = settings.Prefix;
        }

        /// <summary>
        /// Initializes the trigger setup
        /// </summary>
        public void InitializeTriggerSetup(bool debugMode, TriggerSetup triggerSetup)
        {
            // Each call adds another handler; it forwards trigger configuration changes to the
            // recorder given to the constructor.
            StreamInfoCtrlViewModel.EvtTriggerConfigChanged += (e) => recorder.HandleTriggerConfigChange(e);
            // The trigger configuration controls are shown only in debug mode.
            StreamInfoCtrlViewModel.IsTriggerConfigVisible = debugMode;
            TriggerSetupViewModel = new RecorderTriggerSetupViewModel(triggerSetup, recorder);
            StartStopTriggerConfigVisible = true;
        }

        /// <summary>
        /// Called from the user interface after completing a filename editing
        /// </summary>
        /// <remarks>
        /// This updates the filename modifiers on the user interface
        /// </remarks>
        public void UpdateActualFileName()
        {
            // Only raises the notification; the name itself is rebuilt by the Prefix, Suffix and
            // BaseFileName setters.
            OnChanged(nameof(ActualDataFile));
        }

        /// <summary>
        /// Called to update the UI on changed data path
        /// </summary>
        public void PathToDataFilesChanged()
        {
            // Call after the path changes outside this view model, since the PathToDataFiles
            // setter raises neither of these in that case.
            OnChanged(nameof(PathToDataFiles));
            OnChanged(nameof(ShortenedPathToDataFiles));
        }
    }
}
