/*
 * Code-behind and view model for an offline filter instrument panel. The spin handlers read the
 * value in the spinner's TextBox and find it in a fixed selection array on the base view model.
 * They step one index up or down, clamp it to the array bounds and store the chosen entry on the
 * view model held in DataContext. Cutoff frequency is stepped by the view model's own increment
 * and decrement methods instead. The view model links channel-button events from a multiwell
 * layout to the instrument and passes display layouts on to its offline display view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using CommonInstruments.CommonFilterInstrument;
using BranelorDisplayControls.FilterAnalyzerDisplay;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using CyriVan;
using Xceed.Wpf.Toolkit;
using TextBox = System.Windows.Controls.TextBox;

namespace MellaNo.ObraFen
{
    /// <summary>
    /// Interaction logic for OfflineFilterInstrumentUI.xaml
    /// </summary>
    public partial class OfflineFilterInstrumentUI
    {


        

        #region Constructor

        public OfflineFilterInstrumentUI()

        {
            InitializeComponent();
        }

        #endregion

        #region Event Handler


        private void OnOrderSpinUDButtonValueChanged(object sender, SpinEventArgs args)

        {

            // Each handler does nothing unless DataContext is an OfflineFilterInstrumentViewModel.
            var viewModel = DataContext as OfflineFilterInstrumentViewModel;
            if (viewModel != null)

            {
                // The cast requires the spinner's content to be a TextBox; any other content
                // throws InvalidCastException.
                var textBox = (TextBox)((ButtonSpinner)sender).Content;
                // Int32.Parse throws on text that is not an integer. IndexOf returns -1 for a
                // value not in the array, so Increase then picks entry 0 and Decrease gives -2,
                // which the clamp below also turns into 0.
                var index = Array.IndexOf(FilterInstrumentViewModelBase.OrderSelection, Int32.Parse(textBox.Text));

                if (args.Direction == SpinDirection.Increase)
                {
                    index++;
                }
                else
                {
                    index--;
                }
                // Clamping makes the spinner stop at the ends instead of wrapping: with 5 entries,
                // increasing from index 4 gives 5, which is set back to 4.
                if (index < 0)
                {
                    index = 0;
                }
                else if (index >= FilterInstrumentViewModelBase.OrderSelection.Length)
                {
                    index = FilterInstrumentViewModelBase.OrderSelection.Length - 1;
                }
                viewModel.Order = FilterInstrumentViewModelBase.OrderSelection[index];
                // The chosen entry is written back into the TextBox, so the text shows the clamped
                // value.
                textBox.Text = FilterInstrumentViewModelBase.OrderSelection[index].ToString();

            }
        }

        private void OnResonatorFrequencyUDButtonValueChanged(object sender, SpinEventArgs args)
        {
            var viewModel = DataContext as OfflineFilterInstrumentViewModel;
            if (viewModel != null)
            {
                var textBox = (TextBox)((ButtonSpinner)sender).Content;

                // Parsing with en-US reads '.' as the decimal point whatever the machine culture
                // is. The parsed decimal must equal an entry exactly to be found; otherwise the
                // index starts from -1. This handler does not write the TextBox itself.
                var index = Array.IndexOf(FilterInstrumentViewModelBase.ResonatorFrequencySelection, decimal.Parse(textBox.Text, CultureInfo.CreateSpecificCulture("en-US")));
                if (args.Direction == SpinDirection.Increase)
                {
                    index++;
                }
                else
                {
                    index--;
                }
                if (index < 0)
                    index = 0;
                else if (index >= FilterInstrumentViewModelBase.ResonatorFrequencySelection.Length)
                    index = FilterInstrumentViewModelBase.ResonatorFrequencySelection.Length - 1;
                viewModel.ResonanceFrequencyValue = FilterInstrumentViewModelBase.ResonatorFrequencySelection[index];
            }
        }


        private void OnRippleDBSpinUDButtonValueChanged(object sender, Xceed.Wpf.Toolkit.SpinEventArgs args)
        {
            var viewModel = DataContext as OfflineFilterInstrumentViewModel;
            if (viewModel != null)
            {
                var textBox = (TextBox)((ButtonSpinner)sender).Content;
               
                   
                // Same lookup as the resonator handler: an en-US decimal parse, an exact match in
                // RippleDbSelection, then a one-step move clamped to the array.
                var index = Array.IndexOf(FilterInstrumentViewModelBase.RippleDbSelection, decimal.Parse(textBox.Text, CultureInfo.CreateSpecificCulture("en-US")));
                if (args.Direction == SpinDirection.Increase)
                {
                    index++;
                    
                }
                else
                {
                    index--;
                }
                if (index < 0)
                    index = 0;
                else if (index >= FilterInstrumentViewModelBase.RippleDbSelection.Length)
                    index = FilterInstrumentViewModelBase.RippleDbSelection.Length - 1;
                viewModel.RippleDbValue = FilterInstrumentViewModelBase.RippleDbSelection[index];
            }
        }

        private void OnCutoffFrequencyUDButtonValueChanged(object sender, Xceed.Wpf.Toolkit.SpinEventArgs args)
        {

            var viewModel = DataContext as OfflineFilterInstrumentViewModel;
            if (viewModel != null)
            {
                var textBox = (TextBox)((ButtonSpinner)sender).Content;

                // Cutoff has no selection array; the next value comes from the view model's step
                // methods, starting from the parsed text.
                var currentValue = decimal.Parse(textBox.Text, CultureInfo.CreateSpecificCulture("en-US"));

                if (args.Direction == SpinDirection.Increase)
                {
                    currentValue = viewModel.IncrementCutoffFrequency(currentValue);

                } else
                {
                    currentValue = viewModel.DecrementCutoffFrequency(currentValue);
                }

                viewModel.CutoffFrequency = currentValue;

                // The text is taken from the property after assignment, in en-US format, so the
                // next click parses it back the same way.
                textBox.Text = viewModel.CutoffFrequency.ToString(CultureInfo.CreateSpecificCulture("en-US"));
            }


        }


        private void ApplyFilterParametersToAllArrays_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var viewModel = DataContext as OfflineFilterInstrumentViewModel;
            if (viewModel != null)
            {
                // The work is delegated entirely to the view model.
                viewModel.ApplyFilterParametersToAllArrays();
            }
            

        }


        #endregion
    }

    public class OfflineFilterInstrumentViewModel : FilterInstrumentViewModelBase
    {
        
        /// <summary>
        /// Created by the instrument constructor; SetLayout dereferences it.
        /// </summary>
        public FilterOfflineDisplayViewModel FilterOfflineDisplayViewModel;

        private bool isDataAcquisitionRunning;
        public bool IsDataAcquisitionRunning
        {
            get
            {
                return isDataAcquisitionRunning;
            }
            set
            {
                isDataAcquisitionRunning = value;
                // Change notification is raised on every set, even when the value is unchanged.
                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }


        #region Constructor


        /// <summary>
        /// This constructor leaves FilterOfflineDisplayViewModel and MultiwellLayoutViewModel
        /// unassigned, so SetLayout requires the other constructor.
        /// </summary>
        public OfflineFilterInstrumentViewModel() : base(null)
        {

        }


        /// <summary>
        /// construct an instance of OfflineFilterInstrumentViewModel
        /// </summary>
        public OfflineFilterInstrumentViewModel(OfflineFilterInstrument filterInstrument) : base(filterInstrument)
        {
            // The multiwell layout is built from the instrument's filter settings only when an
            // instrument is given.
            if (filterInstrument != null)
            {
               
                this.MultiwellLayoutViewModel = new MultiwellLayoutViewModel(filterInstrument.FilterSettings.MultiwellLayoutSettings);
                // A button in the Set state selects the channel with that hardware ID; any other
                // state deselects it.
                this.MultiwellLayoutViewModel.EvtChannelButtonChanged += channelButtonEventArg => filterInstrument.UpdateChannelSelected(channelButtonEventArg.HardwareID, channelButtonEventArg.ButtonState == ButtonPanelItem.EnMeaButtonState.Set); ;
            }
            else
            {
                // Without an instrument, only the display name is set and no multiwell layout
                // exists.
                this.UserDefinedInstrumentName = "Filter";
            }



            // The display view model is created in both branches, after the layout wiring.
            FilterOfflineDisplayViewModel = new FilterOfflineDisplayViewModel();
        }







        #endregion

        #region Event Handler


        #endregion
        #region IUserControl
        /// <summary>
        /// Called when the user changes the Theme.
        /// </summary>
        /// <param name="oldTheme"></param>
        /// <param name="newTheme"></param>
        [SuppressMessage("ReSharper", "RedundantOverridenMember")]
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {

        }


        #endregion

        #region Public Methods

        #endregion

        /// <summary>
        /// The layout is passed on to the overview display view model; arrayName is not read here.
        /// </summary>
        public void SetLayout(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {

            FilterOfflineDisplayViewModel.FilterOfflineOverviewDisplayViewModel.SetLayout(displayLayout);

        }

    }

   
}
