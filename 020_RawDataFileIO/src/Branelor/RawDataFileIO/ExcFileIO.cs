using System;

namespace Branelor.RawDataFileIO
{
    /// <summary> Exception raised when accessing file fails. </summary>
    public class ExcFileIO : Exception
    {
        /// <summary>
        /// The text is passed to Exception and is returned by Message.
        /// </summary>
        public ExcFileIO(string msg) : base(msg)
        { }
    }
}
