// Stand-in for the Xceed Extended WPF Toolkit's DateTimePart, written from this project's callers; it is not
// the vendor's code.

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The part of a date or time an up-down control steps.
    /// </summary>
    public enum DateTimePart
    {
        /// <summary>
        /// The seconds.
        /// </summary>
        Second
    }
}
