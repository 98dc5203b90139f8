/*
 * Lets an element be asked to invalidate itself.
 */
namespace WelraTra.Plots.Rendering
{
    public interface IInvalidatableElement
    {
        void InvalidateElement();
    }
}
