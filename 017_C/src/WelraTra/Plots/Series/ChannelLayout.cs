/*
 * Places the channels of a rows-by-cols grid in pixel space. Grid shape, slots and display names
 * come from a layout description, and this class adds pixel offsets for each row and column plus
 * one cell size shared by all cells. MapToViewport fills both offset arrays and the cell size from
 * a viewport size and SeparationGap; until it runs, every offset is 0 and ChannelViewport is 0 by
 * 0. GetOffsetOfChannelInViewport and GetChannelForViewPortLocation translate between slots and
 * pixels through those arrays, so a new viewport or gap needs another MapToViewport call first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Describes the layout of the channels in space. The layout is  
    /// assuming that we have some number of rows and some number of
    /// columns. Every channel is mapped to at least one cell in this grid
    /// 
    /// <example>
    /// For example a channel layout of 3 by 3, with 3 channels:
    /// 
    /// 0 1 1
    /// 0 x x
    /// 0 x x
    /// 
    /// the 0 channel has 3 cells, the 1 channel 2 cells, and the channel identified by 'x' 4 cells.
    /// </example>
    /// </summary>
    public class ChannelLayout : IChannelLayout
    {
        /// <summary>
        /// Source of grid size, channel slots and display names; the slot queries below are
        /// forwarded to it.
        /// </summary>
        private IChannelLayoutDescription channelLayoutDescription;
        /// <summary>
        /// The offsets from the upper border of the row
        /// </summary>
        private double[] rowOffsets;
        /// <summary>
        /// The offsets from the left border of the column
        /// </summary>
        private double[] colOffsets;

        /// <summary>
        /// Checks if the upper rectangular grid mapping fits.
        /// e.g. with 7: rows  = 3, cols = 3
        /// </summary>
        public static Tuple<int,int, Func<int,Tuple<int,int>>> OptimalRectangularGridMapping(int countOfCells)
        {
            // Zero or negative counts throw ArgumentOutOfRangeException.
            if(countOfCells < 1)
            {
                throw new ArgumentOutOfRangeException("Number of items that should be placed on the grid has to be greater than 1!!!");
            }
            // s is the square root rounded down, and the grid is s by s, s by s+1 or s+1 by s+1,
            // whichever is the first of these to hold countOfCells. E.g. 5: s = 2, 4 < 5 <= 6, so
            // 2 rows by 3 columns; 7: 7 > 6, so 3 by 3.
            int smallerQuad = (int)(Math.Floor(Math.Sqrt(countOfCells)));
            if (smallerQuad*smallerQuad == countOfCells)
            {
                // The returned function maps a cell index to (row, column) in row-major order,
                // e.g. in a 3 by 3 grid index 5 gives (1, 2).
                return new Tuple<int, int, Func<int, Tuple<int, int>>>(smallerQuad, smallerQuad,
                    x => new Tuple<int, int>(x/smallerQuad, x%smallerQuad));
            }

            if (countOfCells <= smallerQuad*(smallerQuad + 1))
            {
                return new Tuple<int, int, Func<int, Tuple<int, int>>>(smallerQuad, smallerQuad + 1,
                    x => new Tuple<int, int>(x / (smallerQuad+1), x % (smallerQuad + 1)));
            }

            return new Tuple<int, int, Func<int, Tuple<int, int>>>(smallerQuad + 1, smallerQuad + 1,
                    x => new Tuple<int, int>(x / (smallerQuad + 1), x % (smallerQuad + 1)));
        }

        public ChannelLayout(int rows, int cols, Dictionary<int, List<Tuple<int, int>>> channelSlotLayout, Dictionary<int,string> channelDisplayNames = null)
        {
            // The description copies the slot lists and checks their indices, so later changes to
            // the passed dictionaries do not reach this layout.
            this.channelLayoutDescription = new ChannelLayoutDescription(rows, cols, channelSlotLayout, channelDisplayNames);
            // The offset arrays are sized once, here, from the row and column count.
            this.rowOffsets = new double[rows];
            this.colOffsets = new double[cols];
        }

        public ChannelLayout(IChannelLayoutDescription channelLayoutDescription)
        {
            // The description is kept as given, not copied.
            this.channelLayoutDescription = channelLayoutDescription;
            this.rowOffsets = new double[channelLayoutDescription.Rows];
            this.colOffsets = new double[channelLayoutDescription.Cols];
        }

        public int Rows
        {
            get
            {
                return this.channelLayoutDescription.Rows;
            }
        }

        public int Cols
        {
            get
            {
                return this.channelLayoutDescription.Cols;
            }
        }

        public List<int> Channels
        {
            get { return this.channelLayoutDescription.Channels; }
        }

        public string GetDisplayNameOfChannel(int channel)
        {
            return this.channelLayoutDescription.GetDisplayNameOfChannel(channel);
        }

        public bool ContainsChannel(int channel)
        {
            return this.channelLayoutDescription.ContainsChannel(channel);
        }

        public List<Tuple<int, int>> GetSlotOfChannel(int channel)
        {
            return this.channelLayoutDescription.GetSlotOfChannel(channel);
        }

        public int? GetChannelForSlot(int x, int y)
        {
            return this.channelLayoutDescription.GetChannelForSlot(x, y);
        }

        /// <summary>
        /// Pixel gap between neighbouring cells; it takes effect only when MapToViewport runs.
        /// </summary>
        public double SeparationGap { get; set; }

        /// <summary>
        /// Size of one cell in pixels from the last MapToViewport; all cells share it.
        /// </summary>
        public Size ChannelViewport
        {
            get
            {
                return this.channelViewport;
            }
        }

        /// <summary>
        /// Returns one pixel offset per slot of the channel, built as (column offset, row offset),
        /// so Item1 is horizontal although slots are stored as (row, column); an unknown channel
        /// gives null.
        /// </summary>
        public List<Tuple<double,double>> GetOffsetOfChannelInViewport(int channel)
        {
            if (this.channelLayoutDescription.ContainsChannel(channel))
            {
                var slots = this.channelLayoutDescription.GetSlotOfChannel(channel);
                var offsets = new List<Tuple<double, double>>();
                foreach (var slot in slots)
                {
                    offsets.Add(new Tuple<double, double>(this.colOffsets[slot.Item2], this.rowOffsets[slot.Item1]));
                }
                return offsets;
            }
            return null;
        }


        public int? GetChannelForViewPortLocation(Point point)
        {
            // Points below the end of the last row or right of the end of the last column hit no
            // cell.
            if (point.Y >= (this.rowOffsets[this.rowOffsets.Length - 1] + this.channelViewport.Height))
            {
                return null;
            }

            if (point.X >= (this.colOffsets[this.colOffsets.Length - 1] + this.channelViewport.Width))
            {
                return null;
            }

            // x is the row index: it moves on while the next row starts strictly above point.Y, so
            // a point in a gap belongs to the cell before the gap, a point exactly on a row's top
            // offset still counts to the row above, and negative coordinates land in row 0.
            int x = 0;
            while (x+1 < this.rowOffsets.Length && this.rowOffsets[x + 1] < point.Y)
            {
                ++x;
            }
            // y is the column index, found the same way from colOffsets and point.X.
            int y = 0;
            while (y+1 < this.colOffsets.Length && this.colOffsets[y + 1] < point.X)
            {
                ++y;
            }
            return this.channelLayoutDescription.GetChannelForSlot(x, y);
        }

        public List<double> GetRowOffsetsInViewport()
        {
            // Copies the offsets into a new list, so callers cannot alter the stored array.
            var result = new List<double>();
            for(int i = 0; i < this.rowOffsets.Count(); ++i)
            {
                result.Add(this.rowOffsets[i]);
            }
            return result;
        }

        public List<double> GetColumnOffsetsInViewport()
        {
            var result = new List<double>();
            for (int i = 0; i < this.colOffsets.Count(); ++i)
            {
                result.Add(this.colOffsets[i]);
            }
            return result;
        }


        private Size channelViewport = new Size(0,0);

        public void MapToViewport(Size viewport)
        {
            // Rows share the height and columns share the width; each call also refills the
            // matching offset array.
            this.channelViewport = new Size()
            {
                Height = GetColOffsets(viewport.Height, this.Rows, this.SeparationGap, this.rowOffsets),
                Width = GetColOffsets(viewport.Width, this.Cols, this.SeparationGap, this.colOffsets)
            };
        }

        private static double GetColOffsets(double viewPortAxisLength, int divisionCount, double gap, double[] collomnOffsets)
        {
            // The cell size is the length left after the gaps, split evenly and truncated. E.g.
            // length 101, 3 cells, gap 5: (101 - 10) / 3 = 30.33 gives 30, leaving a remainder of
            // 101 - (90 + 10) = 1.
            double channelDimension = Math.Truncate((viewPortAxisLength - (divisionCount - 1) * gap) / divisionCount);
            double remainder = viewPortAxisLength - (divisionCount * channelDimension + (divisionCount - 1) * gap);
            SetChannelOffsetsFromRemainder(channelDimension, gap, remainder, collomnOffsets);
            return channelDimension;
        }

        /// <summary>
        /// Lays the cells out from 0, each offset being the previous one plus cell size and gap;
        /// while the remainder is positive, a step takes one extra pixel, so leftover pixels go to
        /// the first gaps. With cell 30, gap 5, remainder 1 and three cells: 0, 36, 71.
        /// </summary>
        private static void SetChannelOffsetsFromRemainder(double channel, double gap, double remainder, double[] offsets)
        {
            offsets[0] = 0;
            for (int i=1; i < offsets.Count(); ++i)
            {
                if (remainder > 0)
                {
                    --remainder;
                    offsets[i] = offsets[i - 1] + channel + gap + 1;
                    continue;
                }
                offsets[i] = offsets[i - 1] + channel + gap;
            }
        }
    }
}
