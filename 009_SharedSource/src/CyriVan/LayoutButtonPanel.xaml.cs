using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace CyriVan
{
    /// <summary>
    /// Interaction logic for LayoutButtonPanel.xaml
    /// </summary>
    public partial class LayoutButtonPanel : UserControl
    {
        /// <summary>Mouse down position on panel button for Drag&Drop functionality.</summary>
        private Point mouseDownPosition;

        /// <summary>
        /// Creates a new instance of <see cref="LayoutButtonPanel" /> class.
        /// </summary>
        public LayoutButtonPanel()
        {
            InitializeComponent();
        }

        /// <summary>Occures, when button in panel was clicked</summary>
        public event Action<PanelButtonClickedEventArgs> EvtButtonClicked;

        /// <summary>Occures, when button in panel gets keyboard focus</summary>
        public event Action<PanelButtonClickedEventArgs> EvtButtonGotFocus;

        /// <summary>
        /// Call received event
        /// </summary>
        public void OnEvtButtonGotFocus(PanelButtonClickedEventArgs eventArgs)
        {
            // An event with no subscribers is null, so this check keeps the panel from throwing
            // when nobody listens.
            if (EvtButtonGotFocus != null)
                EvtButtonGotFocus(eventArgs);
        }

        /// <summary>
        /// Raises EvtButtonClicked, with the same null guard as the focus event.
        /// </summary>
        public void OnEvtButtonClicked(PanelButtonClickedEventArgs eventArgs)
        {
            if (EvtButtonClicked != null)
                EvtButtonClicked(eventArgs);
        }

        /// <summary>
        /// Sets the data of a panel button to transfer for Drag&Drop functionality.
        /// </summary>
        /// <param name="sender">Panel button control</param>
        /// <param name="e">Mouse event arguments</param>
        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only in electrode selection panel drag and drop is enabled
            if (!(sender is Button button) || ((ButtonPanelViewModel)DataContext).ButtonPanelType != ButtonPanelViewModel.EnButtonPanelType.ElectrodeSelection)
                return;

            // Get and check property of mouse and controlled button
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Measured against the window root, the same reference as the position stored on
                // mouse-down, so the two points can be compared.
                var newMousePosition = e.GetPosition(null);
                // A drag starts only once the pointer moves past the system threshold on either
                // axis, so a click with a little jitter stays a click. The button's Tag is the
                // dragged data and only Copy is offered.
                if (Math.Abs(newMousePosition.X - this.mouseDownPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(newMousePosition.Y - this.mouseDownPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                    DragDrop.DoDragDrop(button, button.Tag, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Invoked by a panel button which was pressed down to determine the position of the mouse.
        /// </summary>
        /// <param name="sender">Panel button control</param>
        /// <param name="e">Mouse event arguments</param>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event is used because a Button handles the ordinary left mouse-down
            // itself. This fills the start point that the move handler compares against.
            this.mouseDownPosition = e.GetPosition(null);
        }

        /// <summary>
        /// Invoked whenever the button gets focus.
        /// </summary>
        /// <param name="sender">Button which got focus</param>
        /// <param name="e">Routed event arguments</param>
        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Invoked whenever the button gets keyboard focus.
        /// </summary>
        /// <param name="sender">Button which got focus</param>
        /// <param name="e">Keyoard focus event arguments</param>
        private void Button_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

    }
}
