/*
 * Implements a panel of multi-state buttons for WPF: each button view model wraps a settings
 * object holding its state count, labels and current state, and a click advances that state and
 * raises an event. The panel view model builds one button view model per settings entry and relays
 * every button's event through its own EvtButtonChanged, so a listener subscribes once at the
 * panel. FixedColumnLayoutPanel places the buttons in rows of WrapColumns, using the children's
 * desired sizes. UpdateButtonStates overwrites buttons by index in the existing collection, so it
 * needs a collection of at least that size from an earlier Initialize call or the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Security.Policy;
using WpfTools;
using WpfTools.MVVM;
using System.Windows.Input;
using System.Windows.Media;
using YAXLib;

namespace CyriVan.BitmaskButtonPanel
{
    public class BitMaskButtonPanelViewModel : ViewModelBase
    {
        private bool enableBitMaskButtonPanelControl;
        private int wrapColumns;


        public bool EnableBitMaskButtonPanelControl
        {
            get { return enableBitMaskButtonPanelControl; }
            set
            {
                enableBitMaskButtonPanelControl = value;
                OnChanged("EnableBitMaskButtonPanelControl");
            }
        }

        /// <summary>
        /// Raised with the index and new state of whichever button was clicked; fed by the relay
        /// handlers attached to each button in the constructor and every Initialize method.
        /// </summary>
        public event Action<BitMaskButtonPanelChangedEventArgs> EvtButtonChanged;

        protected void OnEvtButtonChanged(BitMaskButtonPanelChangedEventArgs obj)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = EvtButtonChanged;
            if (handler != null)
                handler.Invoke(obj);
        }

        public ObservableCollection<BitMaskButtonViewModel> ButtonSettings { get; set; }
        public int TotalColumns { get; set; }
        public int WrapColumns
        {
            get { return wrapColumns; }
            set
            {
                wrapColumns = value;
                OnChanged("WrapColumns");
            }
        }

        public BitMaskButtonPanelViewModel()
        {
            ButtonSettings = new ObservableCollection<BitMaskButtonViewModel>();
            // Starts with 16 sample buttons from the parameterless BitMaskButtonViewModel
            // constructor, each with test labels, three states and button index 0, until an
            // Initialize method replaces them.
            for (int i = 0; i < 16; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel();
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                ButtonSettings.Add(buttonViewModel);
            }
            TotalColumns = 16;
            // Gives two rows of eight for the 16 sample buttons.
            WrapColumns = 8;
        }

        public void Initialize(BitMaskButtonPanelSettings buttonSettings)
        {
            // Replaces the whole collection rather than clearing it; the old buttons keep their
            // relay handlers but no longer sit in ButtonSettings.
            this.ButtonSettings = new ObservableCollection<BitMaskButtonViewModel>();
            for (int i = 0; i < buttonSettings.BitMaskSettings.Count; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel(buttonSettings.BitMaskSettings[i]);
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                this.ButtonSettings.Add(buttonViewModel);
            }
            TotalColumns = buttonSettings.BitMaskSettings.Count;
            // Integer division: 16 buttons give 8 per row, 5 buttons give 2 per row.
            WrapColumns = buttonSettings.BitMaskSettings.Count / 2;
        }

        /// <summary>
        /// Same steps as Initialize, but WrapColumns of 1, which FixedColumnLayoutPanel treats as
        /// one button per row.
        /// </summary>
        public void InitializeWirelessViewModel(BitMaskButtonPanelSettings buttonSettings)
        {
            this.ButtonSettings = new ObservableCollection<BitMaskButtonViewModel>();
            for (int i = 0; i < buttonSettings.BitMaskSettings.Count; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel(buttonSettings.BitMaskSettings[i]);
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                this.ButtonSettings.Add(buttonViewModel);
            }
            TotalColumns = buttonSettings.BitMaskSettings.Count;
            this.WrapColumns = 1;
        }

        /// <summary>
        /// Same steps and single-column WrapColumns as InitializeWirelessViewModel.
        /// </summary>
        public void InitializeW2100ViewModel(BitMaskButtonPanelSettings buttonSettings)
        {
            this.ButtonSettings = new ObservableCollection<BitMaskButtonViewModel>();
            for (int i = 0; i < buttonSettings.BitMaskSettings.Count; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel(buttonSettings.BitMaskSettings[i]);
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                this.ButtonSettings.Add(buttonViewModel);
            }

            TotalColumns = buttonSettings.BitMaskSettings.Count;

            this.WrapColumns = 1;
        }

        /// <summary>
        /// Same steps and single-column WrapColumns as InitializeWirelessViewModel.
        /// </summary>
        public void InitializeME2100ViewModel(BitMaskButtonPanelSettings buttonSettings)
        {
            this.ButtonSettings = new ObservableCollection<BitMaskButtonViewModel>();
            for (int i = 0; i < buttonSettings.BitMaskSettings.Count; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel(buttonSettings.BitMaskSettings[i]);
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                this.ButtonSettings.Add(buttonViewModel);
            }

            TotalColumns = buttonSettings.BitMaskSettings.Count;

            this.WrapColumns = 1;
        }

        /// <summary>
        /// Applies one orientation to every current button; LabelOrientation is a plain auto
        /// property and raises no change notification.
        /// </summary>
        public void SetLabelOrientation(Orientation labelOrientation)
        {
            for (int i = 0; i < ButtonSettings.Count; i++)
            {
                ButtonSettings[i].LabelOrientation = labelOrientation;
            }
        }

        /// <summary>
        /// Same steps and single-column WrapColumns as InitializeWirelessViewModel.
        /// </summary>
        public void InitializeIfb21ViewModel(BitMaskButtonPanelSettings buttonSettings)
        {
            this.ButtonSettings = new ObservableCollection<BitMaskButtonViewModel>();
            for (int i = 0; i < buttonSettings.BitMaskSettings.Count; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel(buttonSettings.BitMaskSettings[i]);
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                this.ButtonSettings.Add(buttonViewModel);
            }

            TotalColumns = buttonSettings.BitMaskSettings.Count;

            this.WrapColumns = 1;
        }

        /// <summary>
        /// Puts a fresh view model at each index taken from the settings; ButtonSettings must
        /// already hold at least that many items or the indexer throws ArgumentOutOfRangeException,
        /// and extra existing buttons are left untouched. Each assignment is raised by the
        /// ObservableCollection as a replace change.
        /// </summary>
        public void UpdateButtonStates(BitMaskButtonPanelSettings buttonSettings)
        {
            for (int i = 0; i < buttonSettings.BitMaskSettings.Count; i++)
            {
                var buttonViewModel = new BitMaskButtonViewModel(buttonSettings.BitMaskSettings[i]);
                buttonViewModel.EvtButtonChanged += (x) =>
                {
                    OnEvtButtonChanged(x);
                };
                this.ButtonSettings[i] = buttonViewModel;
            }
        }
    }

    /// <summary>
    /// Immutable payload of a click: the ButtonIndex from the button's settings and the state it
    /// just moved to.
    /// </summary>
    public class BitMaskButtonPanelChangedEventArgs
    {
        public BitMaskButtonPanelChangedEventArgs(int buttonIndex, int buttonState)
        {
            this.ButtonIndex = buttonIndex;
            this.ButtonState = buttonState;
        }

        public int ButtonIndex { get; private set; }
        public int ButtonState { get; private set; }
    }

    public class BitMaskButtonSettings
    {
        /// <summary>
        /// Bounds BitState: SetNextButtonState cycles it through 0 to NumStates - 1.
        /// </summary>
        public int NumStates { get; private set; }
        public int BitState { get; set; }
        public string Label { get; private set; }
        public string Label2 { get; private set; }

        /// <summary>
        /// Excluded from YAXLib serialization.
        /// </summary>
        [YAXDontSerialize]
        public SolidColorBrush Label2ForegroundBrush { get; private set; }
        public int ButtonIndex { get; private set; }

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Leaves NumStates and ButtonIndex at 0, Label null and IsEnabled false; only Label2 and
        /// its brush get values.
        /// </summary>
        public BitMaskButtonSettings()
        {
            this.Label2 = string.Empty;
            Label2ForegroundBrush = Brushes.Black;
        }

        /// <summary>
        /// label2 pairs the second label's text with its brush; a null tuple throws
        /// NullReferenceException.
        /// </summary>
        public BitMaskButtonSettings(int numStates, int buttonIndex, string label, Tuple<string, SolidColorBrush> label2, bool isEnabled)
        {
            this.NumStates = numStates;
            this.ButtonIndex = buttonIndex;
            this.Label = label;
            this.IsEnabled = isEnabled;
            this.Label2 = label2.Item1;
            Label2ForegroundBrush = label2.Item2;
        }

        /// <summary>
        /// With NumStates 3 the state goes 0, 1, 2, then back to 0 on the next call.
        /// </summary>
        public void SetNextButtonState()
        {
            this.BitState++;
            if (this.BitState == NumStates)
                this.BitState = 0;
        }

        /// <summary>
        /// Example: Label "A", Label2 "B" and state 2 give "A / B: 2".
        /// </summary>
        public string DebugString()
        {
            return String.Format("{0} / {1}: {2}", this.Label, this.Label2, this.BitState);
        }
    }

    /// <summary>
    /// Exposes a settings object to bindings; the getters read straight through to it, and only
    /// IconIndex raises a change notification, after a click.
    /// </summary>
    public class BitMaskButtonViewModel : ViewModelBase
    {
        private BitMaskButtonSettings bitMaskButtonSettings;

        public event Action<BitMaskButtonPanelChangedEventArgs> EvtButtonChanged;

        protected virtual void OnEvtButtonChanged(BitMaskButtonPanelChangedEventArgs obj)
        {
            var handler = EvtButtonChanged;
            if (handler != null)
                handler.Invoke(obj);
        }
        public Orientation LabelOrientation { get; set; }
        public string Label
        {
            get { return bitMaskButtonSettings.Label; }
        }

        public string Label2
        {
            get { return bitMaskButtonSettings.Label2; }
        }

        public bool IsEnabled
        {
            get { return bitMaskButtonSettings.IsEnabled; }
        }

        public SolidColorBrush Label2ForegroundBrush
        {
            get { return bitMaskButtonSettings.Label2ForegroundBrush; }
        }

        /// <summary>
        /// Returns the current state, so with three states it is 0, 1 or 2.
        /// </summary>
        public int IconIndex
        {
            get { return bitMaskButtonSettings.BitState; }
        }

        public ICommand CmdBitMaskClick { get; set; }

        /// <summary>
        /// Sample button with three states, index 0 and test labels; LabelOrientation keeps its
        /// default, Horizontal.
        /// </summary>
        public BitMaskButtonViewModel()
        {
            bitMaskButtonSettings = new BitMaskButtonSettings(3, 0, "TestLabel", new Tuple<string, SolidColorBrush>("TestLabel2", Brushes.Green), true);
            CmdBitMaskClick = new ActionCommand(x =>
            {
                // The state is advanced first so both the IconIndex notification and the event
                // carry the new value.
                bitMaskButtonSettings.SetNextButtonState();
                OnChanged("IconIndex");
                OnEvtButtonChanged(new BitMaskButtonPanelChangedEventArgs(bitMaskButtonSettings.ButtonIndex, bitMaskButtonSettings.BitState));
            }, x => true);
        }
        public BitMaskButtonViewModel(BitMaskButtonSettings buttonSettings)
        {
            this.bitMaskButtonSettings = buttonSettings;
            this.LabelOrientation = Orientation.Horizontal;
            // Same click behaviour as the parameterless constructor, applied to the supplied
            // settings instance, which is held by reference.
            CmdBitMaskClick = new ActionCommand(x =>
            {
                bitMaskButtonSettings.SetNextButtonState();
                OnChanged("IconIndex");
                OnEvtButtonChanged(new BitMaskButtonPanelChangedEventArgs(bitMaskButtonSettings.ButtonIndex, bitMaskButtonSettings.BitState));
            }, x => true);
        }
    }

    /// <summary>
    /// Places children in rows of WrapColumns, each child at its own desired size.
    /// </summary>
    [DesignTimeVisible(false)]
    class FixedColumnLayoutPanel : Panel
    {
        /// <summary>
        /// Columns defaults to 16 and triggers a new measure when changed; WrapColumns defaults to
        /// 8 and triggers a new arrange.
        /// </summary>
        public static DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(FixedColumnLayoutPanel),
                                        new FrameworkPropertyMetadata(16,
                                        FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static DependencyProperty WrapColumnsProperty =
            DependencyProperty.Register("WrapColumns", typeof(int), typeof(FixedColumnLayoutPanel),
                                        new FrameworkPropertyMetadata(8,
                                        FrameworkPropertyMetadataOptions.AffectsArrange));

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }
        public int WrapColumns
        {
            get { return (int)GetValue(WrapColumnsProperty); }
            set { SetValue(WrapColumnsProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var columns = InternalChildren;
            double x = 0;
            double y = 0;
            // Integer division: 16 children with WrapColumns 8 give 2 rows; a WrapColumns of 0
            // throws DivideByZeroException here.
            int rows = InternalChildren.Count / WrapColumns;
            // cellHeight is the horizontal step, finalSize.Width split by WrapColumns, e.g. 320 /
            // 8 = 40 per column; cellWidth only seeds the Rect before its size is overwritten with
            // the child's desired size.
            double cellHeight = finalSize.Width / WrapColumns;
            double cellWidth = finalSize.Height / rows;
            for (int cntr = 0; cntr < columns.Count; cntr++)
            {
                var itemRect = new Rect(x, y, cellHeight, cellWidth);
                itemRect.Width = columns[cntr].DesiredSize.Width;
                itemRect.Height = columns[cntr].DesiredSize.Height;
                columns[cntr].Arrange(itemRect);
                x += cellHeight;
                // After every WrapColumns-th child, return to the left edge and move down by that
                // child's height plus Margin.Bottom plus 4, the spacing MeasureOverride reserves
                // per row.
                if ((cntr + 1) % WrapColumns == 0)
                {
                    y += itemRect.Height + this.Margin.Bottom + 4;
                    x = 0;
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Measures every child against the full available size, but keeps only the last child's
        /// desired size (100 by 200 if there are no children) as the size of every cell.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double columnWidth = 100;
            double columnHeight = 200;
            Size childSize = new Size(columnWidth, columnHeight);
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                childSize = new Size(child.DesiredSize.Width, child.DesiredSize.Height);
            }

            var rows = InternalChildren.Count / WrapColumns;
            var wrapCellSize = new Size();
            // Example: 16 children of 40 by 30 with WrapColumns 8 give 2 rows, height 2 * 30 +
            // Margin.Bottom + 8 and width 8 * 40 = 320.
            wrapCellSize.Height = rows * (childSize.Height) + this.Margin.Bottom + 4 * (rows);
            wrapCellSize.Width = WrapColumns * (childSize.Width);


            return wrapCellSize;
        }
    }
}
