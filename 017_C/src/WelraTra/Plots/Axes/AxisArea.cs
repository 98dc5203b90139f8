namespace WelraTra.Plots.Axes
{
  using System.Windows;
  using System.Windows.Controls;

  public class AxisArea : StackPanel
  {
    public AxisArea()
    {
    }

    /// <summary>
    /// Places <paramref name="axis"/> in this area.
    /// </summary>
    public void ApplyAxis(IAxis axis)
    {
      // The cast fails for an axis that is not a UI element; the check keeps the same axis from
      // being added twice.
      var element = (UIElement)axis;
      if (!this.Children.Contains(element))
      {
        this.Children.Add(element);
      }
    }

    /// <summary>
    /// Takes <paramref name="axis"/> out of this area, if it is here.
    /// </summary>
    public void RemoveAxis(IAxis axis)
    {
      this.Children.Remove((UIElement)axis);
    }
  }
}
