/*
 * Contract for an object that runs the plot's render loop.
 */
namespace WelraTra.Plots.Rendering
{
    public interface IChannelPlotRenderer
    {
        void RenderLoop();
    }
}
