// Stand-in for the Xceed Extended WPF Toolkit's ButtonSpinner, written from this project's callers; it is not
// the vendor's code. The spinner shows its content and raises Spin when the Up or Down key is pressed in it
// (it has no buttons of its own: nothing of the vendor's look is drawn).

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The direction of a spin.
    /// </summary>
    public enum SpinDirection
    {
        /// <summary>
        /// Up: the value increases.
        /// </summary>
        Increase,

        /// <summary>
        /// Down: the value decreases.
        /// </summary>
        Decrease
    }

    /// <summary>
    /// Arguments of the Spin event.
    /// </summary>
    public class SpinEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpinEventArgs"/> class.
        /// </summary>
        /// <param name="direction">The direction of the spin.</param>
        public SpinEventArgs(SpinDirection direction)
        {
            this.Direction = direction;
        }

        /// <summary>
        /// Gets the direction of the spin.
        /// </summary>
        public SpinDirection Direction { get; }
    }

    /// <summary>
    /// Shows its content (e.g. a text box) and raises Spin to step a value up or down.
    /// </summary>
    public class ButtonSpinner : ContentControl
    {
        /// <summary>
        /// Raised when the user steps the value up or down.
        /// </summary>
        public event EventHandler<SpinEventArgs> Spin;

        /// <summary>
        /// Raises the Spin event.
        /// </summary>
        /// <param name="e">The arguments.</param>
        protected virtual void OnSpin(SpinEventArgs e)
        {
            this.Spin?.Invoke(this, e);
        }

        /// <inheritdoc />
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                this.OnSpin(new SpinEventArgs(e.Key == Key.Up ? SpinDirection.Increase : SpinDirection.Decrease));
                e.Handled = true;
            }
        }
    }
}
