using System.Windows.Media;

namespace WelraTra.Plots.Rendering
{
    /// <summary>
    ///  Represents a quantity of light and the color of the light, which a shape paints into a viewport.
    /// </summary>
    /// <remarks>
    /// As the renderplot behind the scenes uses a WritableBitmap logical drawing (<see cref="System.Windows.Media.Visual"/>) is not used.
    /// </remarks>
    public interface IBrush2D
    {
        Color Color { get; }
        /// <summary>
        /// The int ColorCode accompanies Color because drawing targets a bitmap rather than WPF
        /// visuals, as the remarks state.
        /// </summary>
        int ColorCode { get; }

        /// <summary>
        /// Indicates if the channel <see cref="Color"/> should be alpha blended with pixel background or not.
        /// Alpha blending is computationally expensive, therefore it is prefered to be set to False.
        /// </summary>
        bool AlphaBlend { get; }
    }
}
