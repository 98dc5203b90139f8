namespace WelraTra.Plots
{
    /// <summary>
    /// Calls may be suppressed, so a call does not guarantee a redraw.
    /// </summary>
    public interface IInvalidatable
    {
        /// <summary>
        /// Possibly suppressed Invalidation.
        /// </summary>
        void Invalidate();
    }    
}
