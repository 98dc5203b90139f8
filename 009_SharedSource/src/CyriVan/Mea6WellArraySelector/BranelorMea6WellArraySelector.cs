using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfTools.MVVM;

namespace CyriVan.Mea6WellArraySelector
{
  /// <summary>
  /// Layout Panel for 6-cwell layout
  /// </summary>
  public partial class Mea6WellArraySelector : UserControl
  {
    /// <summary>
    /// Bubble routing sends the event up through the ancestors, so any enclosing element can handle
    /// WellArrayClick without a reference to this control.
    /// </summary>
    public static readonly RoutedEvent WellArrayClickEvent = EventManager.RegisterRoutedEvent(
    "WellArrayClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Mea6WellArraySelector));

    public event RoutedEventHandler WellArrayClick
    {
      add { AddHandler(WellArrayClickEvent, value); }
      remove { RemoveHandler(WellArrayClickEvent, value); }
    }

    /// <summary>
    /// Raises the WellArrayClick event.
    /// </summary>
    protected virtual void OnWellArrayclick()
    {
      RoutedEventArgs newEventArgs = new RoutedEventArgs(Mea6WellArraySelector.WellArrayClickEvent);
      RaiseEvent(newEventArgs);
    }

    /// <summary>
    /// Constructor uses default properties.
    /// </summary>
    public Mea6WellArraySelector()
    {
      InitializeComponent();
      // ArrayButton0 comes from the XAML part; checking it here means one button is already
      // selected when the control first shows.
      this.ArrayButton0.IsChecked = true;
    }

    /// <summary>
    /// Executed when an array button is clicked and fires the event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MouesLeftButtonUp(object sender, RoutedEventArgs e)
    {
      // Marking the incoming event handled stops it from travelling further up; WellArrayClick,
      // raised next, then bubbles in its place.
      e.Handled = true;
      OnWellArrayclick();
    }
  }

  /// <summary>
  /// View Model to run the Mea6WellArray usercontrol.
  /// Raises an event when the Selected Array has changed.
  /// </summary>
  public class Mea6WellArraySelectorViewModel : ViewModelBase
  {
    #region private members

    private Mea6WellArraySelector mea6WellArraySelector;
    private int selectedArrayIndex;
    #endregion
    #region public properties
    /// <summary>
    /// The command parameter must be a string holding an integer, because OnCmdButtonClick casts
    /// and parses it.
    /// </summary>
    public System.Windows.Input.ICommand CmdButtonClick { get; private set; }
    /// <summary>
    /// The Index of the Array selected
    /// </summary>
    public int SelectedArrayIndex
    {
      get
      {
        return this.selectedArrayIndex;
      }
      set
      {
        // This setter never raises EvtSelectedElectrodeArrayChanged. With no selector attached, it
        // only stores the value.
        this.selectedArrayIndex = value;
       

        if (this.mea6WellArraySelector != null)
        {
          foreach (var child in this.mea6WellArraySelector.ButtonArrayGrid.Children)
          {
            var button = child as RadioButton;

            if (button?.Tag != null)
            {
              // A Tag that does not parse leaves index at 0, so such a button is checked when
              // value is 0.
              int.TryParse(button.Tag.ToString(), out var index);

              if (index == value)
              {
                button.IsChecked = true;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores the index without touching the buttons and without raising the change event.
    /// </summary>
    public void InitSelectedArrayIndex(int index)
    {
      this.selectedArrayIndex = index;
    }


    /// <summary>
    /// Is the Mea6 selector enabled.
    /// </summary>
    public bool IsEnabled
    {
      // Write-only. Until SetMea6WellArraySelector has been called, the value is dropped and not
      // applied later.
      set
      {
        if (this.mea6WellArraySelector != null)
        {
          this.mea6WellArraySelector.IsEnabled = value;
        }
      }
    }

    #endregion
    #region events
    /// <summary>
    /// Raised when the selected array is changed
    /// </summary>
    public event Action<int> EvtSelectedElectrodeArrayChanged;
    #endregion
    #region Methods
    /// <summary>
    /// Raises the event: EvtSelectedElectrodeArrayChanged.
    /// </summary>
    protected virtual void OnEvtSelectedElectrodeArrayChanged(int arrayIndex)
    {
      // Raising the event with no subscribers does nothing.
      EvtSelectedElectrodeArrayChanged?.Invoke(arrayIndex);
    }
    #endregion
    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    public Mea6WellArraySelectorViewModel()
    {
      CmdButtonClick = new ActionCommand(OnCmdButtonClick, CanExecuteButtonClickCommand);
    }

    /// <summary>
    /// Set the value of the selector in the viemode view.
    /// </summary>
    /// <param name="arraySelector">Mea6WellArraySelector.</param>
    public void SetMea6WellArraySelector(Mea6WellArraySelector arraySelector)
    {
      this.mea6WellArraySelector = arraySelector;
    }
    #endregion

    #region Commands


    /// <summary>
    /// Can the button click command executed.
    /// </summary>
    /// <param name="param">button index.</param>
    /// <returns></returns>
    private bool CanExecuteButtonClickCommand(object param)
    {
      return true;
    }

    /// <summary>
    /// Executes the command of the button.
    /// </summary>
    /// <param name="param">button index.</param>
    private void OnCmdButtonClick(object param)
    {
      // This writes the field, not the property, so the button loop in SelectedArrayIndex does not
      // run. A non-string param fails the cast, and a non-numeric one makes int.Parse throw.
      this.selectedArrayIndex = int.Parse((string)param);
      OnEvtSelectedElectrodeArrayChanged(SelectedArrayIndex);
    }

    #endregion

  }
}
