namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// An event that carries a text, e.g. a video annotation.
    /// </summary>
    public class EventCoordinateAnnotation : EventCoordinate
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        /// <param name="x1">begin in µs</param>
        /// <param name="x2">end in µs</param>
        /// <param name="annotation">the text</param>
        public EventCoordinateAnnotation(double x1, double x2, string annotation)
            : base(x1, x2)
        {
            Annotation = annotation;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Annotation { get; private set; }
    }
}
