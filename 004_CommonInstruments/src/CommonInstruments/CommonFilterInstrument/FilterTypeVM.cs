/*
 * Base for filter-type choices: each subclass reports one FilterType, and two instances compare
 * equal and hash alike whenever their Type values match, regardless of their concrete classes.
 */
using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    public abstract class FilterTypeVM
    {
        public abstract FilterType Type { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Null and non-FilterTypeVM objects are unequal; anything else is compared by the
            // typed overload.
            FilterTypeVM objAsFilterType = obj as FilterTypeVM;
            if (objAsFilterType == null)
                return false;
            return Equals(objAsFilterType);
        }

        public bool Equals(FilterTypeVM vm)
        {
            if (vm == null)
                return false;
            return (this.Type == vm.Type);
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }
    }
}
