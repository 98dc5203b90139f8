/*
 * A diagram node's offset, position, requested size and actual size as doubles, all zero by
 * default.
 */
namespace GalteLio.Persistance
{
    public class NodePosition
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public double PositionX { get; set; }
        public double PositionY { get; set; }

        public double Width { get; set; }
        public double Height { get; set; }
        public double ActualWidth { get; set; }
        public double ActualHeight { get; set; }
    }
}
