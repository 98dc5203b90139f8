using System.Windows;

namespace WpfTools.Binding
{
    /// <summary>
    /// Converts a Boolean true to Visible and a Boolean false to Collapsed.
    /// </summary>
    public class BooleanToCollapsedVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToCollapsedVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
