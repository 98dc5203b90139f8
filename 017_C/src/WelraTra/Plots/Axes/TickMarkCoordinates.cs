namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// The minor and major tick values of an axis and their pixel coordinates.
    /// </summary>
    public struct TickMarkCoordinates
    {
        public TickMarkCoordinates(double[] minorTicks, double[] majorTicks, int[] minorTickCoordinates, int[] majorTickCoordinates)
        {
            this.MinorTicks = minorTicks;
            this.MajorTicks = majorTicks;
            this.MinorTickCoordinates = minorTickCoordinates;
            this.MajorTickCoordinates = majorTickCoordinates;
        }

        public double[] MinorTicks { get; private set; }

        public double[] MajorTicks { get; private set; }

        public int[] MinorTickCoordinates { get; private set; }

        public int[] MajorTickCoordinates { get; private set; }
    }
}
