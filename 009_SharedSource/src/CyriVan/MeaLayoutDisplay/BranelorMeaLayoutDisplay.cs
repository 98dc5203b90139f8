using Branelor.MeaConfigurations;
using CyriVan.Mea6WellArraySelector;
using CyriVan.Mea9WellArraySelector;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WpfTools.MVVM;

namespace CyriVan.MeaLayoutDisplay
{
  /// <summary>
  /// ViewModel of the MeaLayoutDisplayCtrl.
  /// </summary>
  public class MeaLayoutDisplayCtrlViewModel : ViewModelBase
  {
    #region Events

    /// <summary>
    /// Raised when the selected array is changed
    /// </summary>
    public event Action<int> EvtSelectedArrayChanged;
    /// <summary>
    /// Raises the event: EvtSelectedArrayChanged.
    /// </summary>
    /// <param name="obj">id of the new selected array.</param>
    protected virtual void OnEvtSelectedArrayChanged(int obj)
    {
      EvtSelectedArrayChanged?.Invoke(obj);
    }

    /// <summary>
    /// Raised when the value of the toggle buttons in the selector plate are changed
    /// </summary>
    public event Action<int, bool> EvtPanelButtonClicked;

    #endregion

    #region private members
    private MeaLayout meaLayout;
    private bool isMultiwellLayout;
    private bool mea6WellSelectorVisible;
    private MultiwellLayoutSettings multiwellLayoutSettings;
    private bool mea9WellSelectorVisible;
    #endregion

    #region public Properties

    /// <summary>
    /// View model linked to the Mea6 selector.
    /// </summary>
    public Mea6WellArraySelectorViewModel Mea6WellArraySelectorViewModel { get; set; }

    /// <summary>
    /// View model linked to the Mea9 selector.
    /// </summary>
    public Mea9WellArraySelectorViewModel Mea9WellArraySelectorViewModel { get; set; }

    /// <summary>
    /// The name of the MEA layout.
    /// </summary>
    public string MeaLayoutName =>  meaLayout.MeaName;

    /// <summary>
    /// The Information about the first ELA in the layout.
    /// </summary>
    public string FirstArrayName
    {
      get
      {
        // Needs a layout with MultiWellInfo and at least one entry in ElectrodeArrayInfos. It
        // always reads entry 0, whatever array is selected.
        var retVal = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName;

        if (meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayCreationType != "")
        {
          // For name "A" with creation type "B" this yields "A (B)". An empty creation type leaves
          // the name alone.
          retVal = retVal + " (" + meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayCreationType + ")";
        }

        return retVal;
      }
    }


    /// <summary>
    /// is the selected layout a multiwell layout
    /// </summary>
    public bool IsMultiwellLayout
    {
      get { return isMultiwellLayout; }
      set
      {
        isMultiwellLayout = value;
        OnChanged("IsMultiwellLayout");        
      }
    }

    /// <summary>
    /// Is the MEA6-well-selector visible
    /// </summary>
    public bool Mea6WellSelectorVisible
    {
      get { return mea6WellSelectorVisible; }
      set
      {
        mea6WellSelectorVisible = value;
        OnChanged("Mea6WellSelectorVisible");
      }
    }

    /// <summary>
    /// Is the MEA9-well-selector visible
    /// </summary>
    public bool Mea9WellSelectorVisible
    {
      get { return mea9WellSelectorVisible; }
      set
      {
        mea9WellSelectorVisible = value;
        OnChanged("Mea9WellSelectorVisible");
      }
    }

    /// <summary>
    /// Can the MEA layout panel be enabled by the user.
    /// </summary>
    public bool IsLayoutPanelEnabled
    {
      get => true;
    }

    /// <summary>
    /// The view model belongs to the electrode layout panel of the MEA layout display.
    /// </summary>
    public ButtonPanelViewModel ButtonPanelViewModel { get; set; }

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public MeaLayoutDisplayCtrlViewModel()
    {
      // A placeholder layout is needed so that MeaLayoutName and FirstArrayName have something to
      // read before InitializeLayout runs.
      this.meaLayout = MeaLayout.GetDummyLayout("Default Layout");
      multiwellLayoutSettings = new MultiwellLayoutSettings();
      this.ButtonPanelViewModel = new ButtonPanelViewModel();
      // Button states must be initialised before GetMeaButtonStates reads them. Here every button
      // starts Selected, while InitializeLayout starts them Disabled.
      multiwellLayoutSettings.InitButtonStates(meaLayout, ButtonPanelItem.EnMeaButtonState.Selected);
      var meaButtonStates = multiwellLayoutSettings.GetMeaButtonStates();

      // A display-only panel that is also disabled, so no clicks come from it until
      // InitializeLayout switches its type.
      ButtonPanelViewModel.Initialize(new Size(24, 24), new ButtonPanelSettings(meaLayout), meaButtonStates, ButtonPanelViewModel.EnButtonPanelType.DisplayOnly, false, false);
      ButtonPanelViewModel.IsEnabled = false;

      this.Mea6WellSelectorVisible = false;

      // The field is written directly, so no change notification is sent during construction.
      this.isMultiwellLayout = false;

      this.Mea6WellArraySelectorViewModel = new Mea6WellArraySelectorViewModel();
      // Both selectors forward to the same handler path, so subscribers of EvtSelectedArrayChanged
      // cannot tell which selector fired.
      Mea6WellArraySelectorViewModel.EvtSelectedElectrodeArrayChanged += Mea6WellArraySelectorViewModel_EvtSelectedElectrodeArrayChanged;

      this.Mea9WellArraySelectorViewModel = new Mea9WellArraySelectorViewModel();
      Mea9WellArraySelectorViewModel.EvtSelectedElectrodeArrayChanged += Mea9WellArraySelectorViewModel_EvtSelectedElectrodeArrayChanged;


      ButtonPanelViewModel.EvtPanelButtonClicked += OnEvtPanelButtonClicked;


    }
    #endregion

    #region EventHandling
    /// <summary>
    /// Executed when the Mea9 ArrayIndex has changed.
    /// </summary>
    /// <param name="arrayIndex"></param>
    private void Mea9WellArraySelectorViewModel_EvtSelectedElectrodeArrayChanged(int arrayIndex)
    {
      OnEvtSelectedArrayChanged(arrayIndex);

      // Bindings re-read FirstArrayName after the selection changes.
      base.OnChanged("FirstArrayName");
    }

    /// <summary>
    /// Executed when the Mea6 ArrayIndex has changed.
    /// </summary>
    /// <param name="arrayIndex"></param>
    private void Mea6WellArraySelectorViewModel_EvtSelectedElectrodeArrayChanged(int arrayIndex)
    {
      OnEvtSelectedArrayChanged(arrayIndex);
      base.OnChanged("FirstArrayName");
    }

    /// <summary>
    /// Handels the event EvtButtonClicked()
    /// </summary>
    /// <param name="item"></param>
    private void OnEvtPanelButtonClicked(ButtonPanelItem item)
    {
      OnButtonClicked(item);
    }

    /// <summary>
    /// Raises the event: EvtPanelButtonClicked to inform the parent.
    /// </summary>
    /// <param name="item">Information about the electrode button clicked.</param>
    private void OnButtonClicked(ButtonPanelItem item)
    {
      var myEvent = EvtPanelButtonClicked;
      // The bool is true only for Selected; every other button state is reported as false.
      myEvent?.Invoke(item.HardwareID, item.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
    }
    #endregion




    #region Methods
    /// <summary>
    /// Initializes the layout.
    /// </summary>
    /// <param name="layout">the new mea layout</param>
    public void InitializeLayout(MeaLayout layout, bool useHardwareID)
    {
      // The layout must be assigned before the button states are rebuilt and before the name
      // notifications, since both read meaLayout.
      this.meaLayout = layout;

      // After a new layout every button starts Disabled, and the panel becomes a three-state
      // channel selector.
      multiwellLayoutSettings.InitButtonStates(meaLayout, ButtonPanelItem.EnMeaButtonState.Disabled);
      var meaButtonStates = multiwellLayoutSettings.GetMeaButtonStates();

      ButtonPanelViewModel.Initialize(new Size(24, 24), new ButtonPanelSettings(meaLayout), meaButtonStates,
        ButtonPanelViewModel.EnButtonPanelType.ChannelSelectionTripleStates, useHardwareID, false);

      // Both names are computed from meaLayout, so bindings must be told explicitly to re-read
      // them.
      base.OnChanged("MeaLayoutName");
      base.OnChanged("FirstArrayName");
    }



    #endregion
  }
}
