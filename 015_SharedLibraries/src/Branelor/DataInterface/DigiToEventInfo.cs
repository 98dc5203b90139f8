/*
 * Holds four integers, index, id, valBefore and valAfter, set by the constructor and open to
 * change through public setters.
 */
namespace Branelor.DataInterface
{
    internal class DigiToEventInfo
    {
        public int index { get; set; }

        public int id { get; set; }

        public int valBefore { get; set; }

        public int valAfter { get; set; }

        public DigiToEventInfo(int index, int id, int valBefore, int valAfter)
        {
            this.index = index;
            this.id = id;
            this.valBefore = valBefore;
            this.valAfter = valAfter;
        }
    }
}
