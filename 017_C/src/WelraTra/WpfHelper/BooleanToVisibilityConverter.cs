using System.Windows;
using WpfTools.Binding;

namespace WelraTra.WpfHelper
{
    // Converts a Boolean true to Collapsed and a Boolean false to Visible
    public class InverseBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        /// <summary>
        /// The first argument is the result for true, the second for false.
        /// </summary>
        public InverseBooleanToVisibilityConverter() : base(Visibility.Collapsed, Visibility.Visible) { }
    }
}
