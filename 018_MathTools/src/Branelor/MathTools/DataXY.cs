namespace Branelor.MathTools
{
   /// <summary>
   /// This classes holds data entries for X Y positions.
   /// </summary>
    public class DataXY
    {
        #region Fields
        // Channel ID
        public int ChID;
        // X Position
        public int X;
        // Y Position
        public int Y;
        // Data Value
        public long Value = -1;
        #endregion
    }
}
