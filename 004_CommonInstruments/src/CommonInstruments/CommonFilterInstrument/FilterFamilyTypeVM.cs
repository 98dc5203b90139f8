using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Base of view model for <see cref="FamilyType"/>.
    /// </summary>
    public abstract class FilterFamilyTypeVM
    {
        /// <summary>
        /// Gets instanse of <see cref="FamilyType"/> assosiated with current <see cref="FilterFamilyTypeVM"/>
        /// </summary>
        public abstract FamilyType Type { get; }

        public abstract bool IsDownSamplingApplicable { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var asFilterFamily = obj as FilterFamilyTypeVM;

            if (asFilterFamily == null)
                return false;

            // Only Type is compared. Two different instances, or even different subclasses, with
            // the same Type are equal.
            return this.Type == asFilterFamily.Type;
        }

        public bool Equals(FilterFamilyTypeVM vm)
        {
            if (vm == null)
                return false;

            return this.Type == vm.Type;
        }

        public override int GetHashCode()
        {
            // The hash comes from Type alone so that it stays consistent with both Equals
            // overloads.
            return this.Type.GetHashCode();
        }
    }
}
