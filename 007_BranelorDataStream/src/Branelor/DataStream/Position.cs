/*
 * Holds an integer X/Y pair with value equality. Two Locations are equal when both coordinates
 * match, and the hash uses only X.
 */
using System;

namespace Branelor.DataStream
{
    public class Location
    {
        public int X { get; set; }
        public int Y { get; set; }
        public Location(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            // The cast is unchecked, so comparing with any non-Location object throws
            // InvalidCastException.
            Location loc = (Location)obj;
            if ((loc.X == this.X) && (loc.Y == this.Y))
                return true;
            return false;
        }
    }
}
