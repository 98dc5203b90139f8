/*
 * Describes a group by a required Begin and an optional End and Repeat. The parameterless
 * constructor leaves Begin at 0 and the other two null.
 */
namespace GalteLio.Parameter
{
    public class GroupInfo
    {
        public GroupInfo()
        { }

        public GroupInfo(int begin, int? end, int? repeat)
        {
            Begin = begin;
            End = end;
            Repeat = repeat;
        }

        public int Begin { get; set; }
        public int? End { get; set; }
        public int? Repeat { get; set; }
    }
}
