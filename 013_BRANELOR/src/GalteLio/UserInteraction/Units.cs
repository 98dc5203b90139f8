using System.Collections.Generic;
using System.Linq;

namespace GalteLio.UserInteraction
{
    /// <summary>
    /// A unit a time can be entered in: its name and its length in nanoseconds
    /// </summary>
    public class Unit
    {
        public Unit(string name, long factor)
        {
            Name = name;
            Factor = factor;
        }

        /// <summary>
        /// Name of the unit as shown to the user, e.g. "ms"
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Length of the unit in nanoseconds
        /// </summary>
        public long Factor { get; }
    }

    /// <summary>
    /// A time as the user enters it: a whole number in one of the offered units.
    /// The time is kept in nanoseconds; Time is the time in the selected unit.
    /// </summary>
    public class Units
    {
        private readonly List<Unit> units = new List<Unit>();
        private Unit selectedUnit;
        private long timeInNanoSeconds;

        /// <summary>
        /// Offers the unit; the first unit added is selected
        /// </summary>
        public void Add(Unit unit)
        {
            units.Add(unit);
            if (selectedUnit == null)
            {
                selectedUnit = unit;
            }
        }

        /// <summary>
        /// Names of the offered units
        /// </summary>
        public List<string> UnitNames
        {
            get { return units.Select(u => u.Name).ToList(); }
        }

        /// <summary>
        /// Name of the selected unit
        /// </summary>
        public string Unit
        {
            get { return selectedUnit?.Name; }
        }

        /// <summary>
        /// Selects the unit by its name; the time in nanoseconds is kept
        /// </summary>
        public string SelectedUnit
        {
            get { return selectedUnit?.Name; }
            // First throws InvalidOperationException when no offered unit has that name. Only the
            // unit changes, so Time afterwards shows the same nanoseconds in the new unit.
            set { selectedUnit = units.First(u => u.Name == value); }
        }

        /// <summary>
        /// The time in the selected unit
        /// </summary>
        public long Time
        {
            // Integer division truncates: 1,500,000 ns in a unit of factor 1,000,000 reads as 1.
            // This needs a selected unit, so at least one unit must have been added.
            get { return timeInNanoSeconds / selectedUnit.Factor; }
            // The value is stored as value times factor. A product beyond the range of long wraps
            // in an unchecked context.
            set { timeInNanoSeconds = value * selectedUnit.Factor; }
        }

        /// <summary>
        /// The time in nanoseconds. Setting it selects the largest unit that shows it as a whole number
        /// (the smallest unit when none does); a time of 0 keeps the selected unit.
        /// </summary>
        public long TimeInNanoSeconds
        {
            get { return timeInNanoSeconds; }
            set
            {
                timeInNanoSeconds = value;
                if (value != 0 && units.Count > 0)
                {
                    // The longest unit comes first, so the first exact divisor wins. With factors
                    // 1, 1000 and 1,000,000: 3,000,000 ns selects the 1,000,000 unit, 1,500,000 ns
                    // selects 1000 and 1,500 ns selects 1.
                    var byLength = units.OrderByDescending(u => u.Factor).ToList();
                    // A unit of factor 1 always divides, so the fallback to the shortest unit is
                    // used only when no such unit is offered.
                    selectedUnit = byLength.FirstOrDefault(u => value % u.Factor == 0) ?? byLength.Last();
                }
            }
        }
    }
}
