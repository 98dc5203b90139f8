/*
 * Holds constants for subclasses: file version, '=' delimiter, CRLF line ending and field widths,
 * plus a settable Magic string.
 */
namespace Branelor.RawDataFileIO {
    public abstract class DataIO {
        protected const int fileVersion = 16;
        protected const char delimiter = '=';
        protected const string eol = "\r\n";

        protected const int field20 = 20;
        protected const int field50 = 50;
        protected const int field100 = 100;
        protected const int field200 = 200;
        protected const int fieldCommentSize = 1100;

        public string Magic { get; set; }

        /// <summary>
        /// Derived as 1100 - 100 = 1000.
        /// </summary>
        public int MaxCommentSize => fieldCommentSize - 100;

        public const long InvalideFilePos = -1L;
    }
}
