/*
 * Choices for writing axis numbers plainly or in two exponent styles.
 */
namespace WelraTra.Plots.Axes
{
    public enum ScientificNumericalNotation{
        None,//3,2,1,0
        Normalized,//3.0e0;2.0e0;1.0e0;0.0e0
        E //3e0;2e0;1e0;0e0
    }
}
