using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Rectangle of sensors given by the columns Left..Right and the rows Top..Bottom, borders included.
    /// </summary>
    public class Frame
    {
        #region Properties

        /// <summary>
        /// First column of the frame.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// First row of the frame.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Last column of the frame (included).
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Last row of the frame (included).
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Number of columns of the frame.
        /// </summary>
        public int Width { get { return Right - Left + 1; } }

        /// <summary>
        /// Number of rows of the frame.
        /// </summary>
        public int Height { get { return Bottom - Top + 1; } }

        #endregion

        #region Constructors

        /// <summary>
        /// The default frame is not empty: it covers the single sensor at column 0, row 0, so Width
        /// and Height are both 1.
        /// </summary>
        public Frame()
        {
            Left = 0;
            Top = 0;
            Right = 0;
            Bottom = 0;
        }

        /// <summary>
        /// Borders are taken as given, without checks. Left 2 and Right 5 give Width 4; Right =
        /// Left − 1 gives Width 0, and Containes is then false for every column.
        /// </summary>
        public Frame(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks if the sensor at column and row lies inside the frame.
        /// </summary>
        /// <param name="column">Column of the sensor</param>
        /// <param name="row">Row of the sensor</param>
        /// <returns>Returns true if the sensor is inside the frame else false.</returns>
        public bool Containes(int column, int row)
        {
            // All four borders count as inside.
            return column >= Left && column <= Right && row >= Top && row <= Bottom;
        }

        #endregion
    }
}
