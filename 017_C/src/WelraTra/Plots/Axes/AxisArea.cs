namespace WelraTra.Plots.Axes
{
  using System.Windows.Controls;

  public class AxisArea : StackPanel
  {
    public AxisArea()
    {
    }
  }
}
