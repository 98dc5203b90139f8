namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// What a coordinate converter of an axis is made from: the visible range, the direction and the length in pixels.
    /// </summary>
    public struct AxisParams
    {
        public double VisibleLowerBound { get; set; }

        public double VisibleUpperBound { get; set; }

        public AxisOrientation AxisOrientation { get; set; }

        /// <summary>
        /// Reverses the direction of the coordinates.
        /// </summary>
        public bool TurnCoordinates { get; set; }

        /// <summary>
        /// Length of the axis in pixels.
        /// </summary>
        public double Width { get; set; }
    }
}
