/*
 * A sized element that draws itself into a render context using one pass's data.
 */
using WelraTra.Plots.Rendering;

namespace WelraTra.Plots
{
    public interface IDrawable
    {
        double Width { get; set; }
        double Height { get; set; }

        void OnDraw(IRenderContext2D renderContext, IRenderPassData renderPassData);
    }
}
