/*
 * Code-behind for a control where the user picks a channel pair by dragging the mouse. Pressing on
 * an electrode item circles it and starts a red line, and moving stretches the line. Each item
 * that becomes selected during the drag gets a second circle. Releasing passes the first channel
 * and the selected channel to the view model. Markers are drawn on OverlayCanvas, which is cleared
 * at the end of each gesture. A menu action deletes the selected operation through the same view
 * model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CyriVan.ChannelSelectControl;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    public partial class PairwiseChannelView : UserControl
    {
        /// <summary>
        /// Registered under the name "FirstSelectedElectrode" with FirstSelecteChannelElectrode as
        /// its wrapper; every change runs PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty FirstSelectedElectrodeProperty = DependencyProperty.Register("FirstSelectedElectrode", typeof(ChannelElectrode), typeof(PairwiseChannelView),
            new PropertyMetadata(null, PropertyChangedCallback)); 

        public ChannelElectrode FirstSelecteChannelElectrode
        {
            get { return (ChannelElectrode)GetValue(FirstSelectedElectrodeProperty); }
            set { SetValue(FirstSelectedElectrodeProperty, value); }
        }

        #region Handle firstchannel DP & vm binding
        /// <summary>
        /// Runs from the center of the first item to the pointer; it is non-null only between mouse
        /// down and mouse up, and the MouseMove handler checks for that.
        /// </summary>
        private Line connection;

        /// <summary>
        /// Set on mouse down and compared with the selected item on mouse up.
        /// </summary>
        private ChannelElectrode firstChannel;
        /// <summary>
        /// The item marked last by ListBoxItem_Selected, used to skip redrawing when the same item
        /// is selected again.
        /// </summary>
        private ChannelElectrode secondChannel;

        /// <summary>
        /// Reused within one gesture, so only one second marker exists at a time.
        /// </summary>
        private Ellipse secondEllipse;

        private void BindProperty(ChannelElectrode property)
        {
            // Writes only when the value differs from the current property value.
            if (!object.Equals(property, this.FirstSelecteChannelElectrode))
                this.FirstSelecteChannelElectrode = property;
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PairwiseChannelView)d).BindProperty((ChannelElectrode)e.NewValue);
        }
        #endregion
        #region Construcotr
        public PairwiseChannelView()
        {
            this.InitializeComponent();
        }
        #endregion
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = sender as ListBoxItem;

            if (selectedItem == null)
                return;

            var ce = selectedItem.Content as ChannelElectrode;

            if (ce == null)
                return;

            this.firstChannel = ce;
            // Publishes the first channel through the dependency property so that bindings can see
            // it.
            this.FirstSelecteChannelElectrode = ce;
            // The item's center in its own coordinates is transformed into overlay coordinates, so
            // the markers line up wherever the item sits in the list.
            var center = new Point(selectedItem.ActualWidth / 2, selectedItem.ActualHeight / 2);
            var point = selectedItem.TransformToVisual(this.OverlayCanvas).Transform(center);
            var ellipse = new Ellipse();
            // The ellipse is 1.2 times the item size and centered on it: a 40x30 item gets a 48x36
            // ellipse placed at center minus 24 and 18.
            ellipse.Width = 1.2 * selectedItem.ActualWidth;
            ellipse.Height = 1.2 * selectedItem.ActualHeight;
            ellipse.Stroke = Brushes.Red;
            ellipse.StrokeThickness = 2;
            Canvas.SetLeft(ellipse, point.X - ellipse.Width / 2);
            Canvas.SetTop(ellipse, point.Y - ellipse.Height / 2);
            this.OverlayCanvas.Children.Add(ellipse);
            this.connection = new Line();
            this.connection.Stroke = Brushes.Red;
            this.connection.StrokeThickness = 2;
            this.connection.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

            // The line starts with zero length at the center, and MouseMove moves only its end
            // point.
            this.connection.X1 = point.X;
            this.connection.Y1 = point.Y;
            this.connection.X2 = point.X;
            this.connection.Y2 = point.Y;

            this.OverlayCanvas.Children.Add(connection);

            // Subscribed on each press and removed on each release, so the line follows the
            // pointer only during a drag.
            ElectrodeChannels.MouseMove += ElectrodeChannels_MouseMove;
        }

        private void ListBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unsubscribing first stops any line updates once the gesture has ended.
            ElectrodeChannels.MouseMove -= ElectrodeChannels_MouseMove;

            var vm = this.DataContext as PairwiseChannelViewModel;
            
            if (vm != null)
            {
                // The second channel is whatever the list has selected at release, not the
                // secondChannel field.
                var channel2 = (CyriVan.ChannelSelectControl.ChannelElectrode)(this.ElectrodeChannels.SelectedItem);
                // Releasing on the starting item adds no pair.
                if (firstChannel != channel2)
                    vm.AddChannelPair(firstChannel, channel2);
            }
            // Removes all markers and resets the gesture state, so the next press starts from
            // scratch.
            this.OverlayCanvas.Children.Clear();
            this.connection = null;
            this.secondEllipse = null;
            this.firstChannel = null;
            this.secondChannel = null;
            // With the selection cleared, the Selected event can fire again for the same item in
            // the next gesture.
            ElectrodeChannels.SelectedItem = null;
        }

        private void ElectrodeChannels_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (connection != null)
            {
                // The position is taken relative to the overlay, so the end of the line stays
                // under the pointer.
                var point = e.GetPosition(this.OverlayCanvas);
                connection.X2 = point.X;
                connection.Y2 = point.Y;
            }
        }

        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            var selectedItem = sender as ListBoxItem;

            if (selectedItem == null)
                return;

            var ce = selectedItem.Content as ChannelElectrode;

            if (ce == null)
                return;

            // Selecting the same item again leaves its marker as it is.
            if (this.secondChannel == ce)
                return;

            secondChannel = ce;
            var center = new Point(selectedItem.ActualWidth / 2, selectedItem.ActualHeight / 2);
            var point = selectedItem.TransformToVisual(this.OverlayCanvas).Transform(center);

            // Created once per gesture and reset to null on mouse up.
            if (secondEllipse == null)
            {
                secondEllipse = new Ellipse();
            }

            secondEllipse.Width = 1.2 * selectedItem.ActualWidth;
            secondEllipse.Height = 1.2 * selectedItem.ActualHeight;
            secondEllipse.Stroke = Brushes.Red;
            secondEllipse.StrokeThickness = 2;
            Canvas.SetLeft(secondEllipse, point.X - secondEllipse.Width / 2);
            Canvas.SetTop(secondEllipse, point.Y - secondEllipse.Height / 2);

            // The same ellipse is moved on later selections, so it is added to the canvas only
            // once.
            if (!this.OverlayCanvas.Children.Contains(secondEllipse))
                this.OverlayCanvas.Children.Add(secondEllipse);
        }

        private void ChannelPairOperationMenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PairwiseChannelViewModel;
            if (vm != null)
            {
                // Uses the selection in the operations list box; nothing happens when no operation
                // is selected.
                var pairwiseChannelOperation = ChannelPairOperationLB.SelectedItem as SinglePairwiseChannelOperation;

                if (pairwiseChannelOperation != null)
                    vm.RemoveChannelOperation(pairwiseChannelOperation);
            }
        }
    }
}
