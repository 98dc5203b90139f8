/*
 * Holds an ascending ladder of voltage resolution steps, each with a microvolt value, a
 * description, a unit and a divisor, plus an index that marks the selected step. Increment,
 * Decrement and the ++/-- operators move that index one step but never past either end. The
 * setters and the constructor jump to a step by exact value or description and leave unknown input
 * without effect. AddVoltage extends the ladder while keeping it sorted.
 * SetToNearestResolutionIntervalOf maps another instance's selection onto the closest step here.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace BetaScreen
{
    public class VoltageResolutionInterval
    {
        private const int DefaultVoltageValueInMicrovolt = 100;
        /// <summary>
        /// Index into voltageSteps of the selected step; every Actual* property reads through it,
        /// so it must stay within 0..Count-1.
        /// </summary>
        private int actualVoltageRangeIndex;

        #region PublicMethods

        public void Decrement()
        {
            if (this.actualVoltageRangeIndex > 0)
            {
                this.actualVoltageRangeIndex--;
            }
        }

        public void Increment()
        {
            // The bound uses the current count, so steps added by AddVoltage can be reached; at
            // the last step nothing changes.
            if (this.actualVoltageRangeIndex < this.voltageSteps.Count - 1)
            {
                this.actualVoltageRangeIndex++;
            }
        }
        public bool ContainsVoltageValueInMicrovolt(int value)
        {
            // Matches only the exact microvolt value; ContainsDescription checks descriptions
            // separately.
            return this.voltageSteps.FindIndex(e => e.Item1 == value) > -1;

        }

        public bool ContainsDescription(string description)
        {
            // The string comparison is ordinal and case-sensitive, so "1mv" does not match "1mV".
            return this.voltageSteps.FindIndex(e => e.Item2 == description) > -1;
        }


        /// <summary>
        /// Rejects a negative value, a blank description or unit, a factor below 1, and any value
        /// or description already present.
        /// </summary>
        public bool AddVoltage(int voltageValueInMicrovolt, string description, string unit, int factor)
        {
            // try to find the position and insert it
            if (voltageValueInMicrovolt < 0 || string.IsNullOrWhiteSpace(description) || string.IsNullOrWhiteSpace(unit) || factor < 1)
            {
                return false;
            }

            if (this.ContainsVoltageValueInMicrovolt(voltageValueInMicrovolt) || this.ContainsDescription(description))
            {
                return false;
            }

            // The selected value is captured first because inserting before it shifts its index.
            var actVoltageValueInMicrovolt = this.voltageSteps[this.actualVoltageRangeIndex].Item1;
            // The new step goes before the first larger value. Example: adding 150 inserts it
            // between 100 and 200.
            var index = this.voltageSteps.FindIndex(e => voltageValueInMicrovolt < e.Item1);

            if (index == -1) // add it at the end
            {
                this.voltageSteps.Add(new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }
            else
            {
                this.voltageSteps.Insert(index, new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }

            // Re-finds the captured value so the selection stays on the same step. Example: with
            // 100 µV at index 6, adding 3 pushes it to index 7.
            this.actualVoltageRangeIndex = this.voltageSteps.FindIndex(e => e.Item1 == actVoltageValueInMicrovolt);

            return true;
        }

        /// <summary>
        /// Sets the actual voltage resolution to a default interval which has the lowest difference to the one given.
        /// </summary>
        /// <param name="voltageResolutionInterval">Voltage resolution used to set actual resolution to a default interval.</param>
        public void SetToNearestResolutionIntervalOf(VoltageResolutionInterval voltageResolutionInterval)
        {
            var valToMatch = voltageResolutionInterval.ActualValueInMicroVolt;

            if (valToMatch < 1)
            {
                this.actualVoltageRangeIndex = this.voltageSteps.FindIndex(e => e.Item1 == 100);
            }

            var actualMin = int.MaxValue;

            // Keeps the step with the smallest absolute distance. Example: for 150, 100 and 200
            // both differ by 50; 100 is met first.
            for (var i = 0; i < this.voltageSteps.Count; i++)
            {
                // The comparison is strict, so a later step at equal distance is skipped and ties
                // resolve to the lower step.
                if (Math.Abs(this.voltageSteps[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt) >= actualMin)
                {
                    continue;
                }

                this.actualVoltageRangeIndex = i;
                actualMin = Math.Abs(this.voltageSteps[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt);
            }
        }

        #endregion
        /// <summary>
        /// Gets the number of the voltage range in microvolt.
        /// </summary>
        public int ActualValueInMicroVolt { get { return this.voltageSteps[this.actualVoltageRangeIndex].Item1; } set { var indexResult = this.voltageSteps.FindIndex(e => e.Item1 == value); while (indexResult > -1) { this.actualVoltageRangeIndex = indexResult; break; } } }
        /// <summary>
        /// Gets the description of the voltage range.
        /// </summary>
        [YAXDontSerialize]
        public string ActualDescription { get { return this.voltageSteps[this.actualVoltageRangeIndex].Item2; } set { var indexResult = this.voltageSteps.FindIndex(e => e.Item2 == value); while (indexResult > -1) { this.actualVoltageRangeIndex = indexResult; break; } } }

        /// <summary>
        /// Gets the unit of the voltage range.
        /// </summary>
        [YAXDontSerialize]
        public string ActualUnit { get { return this.voltageSteps[this.actualVoltageRangeIndex].Item3; } }
        /// <summary>
        /// Factor to scale microvolt value to actual unit
        /// </summary>
        [YAXDontSerialize]
        public int ActualUnitFactor { get { return this.voltageSteps[this.actualVoltageRangeIndex].Item4; } }
        /// <summary>
        /// Gets a boolean value indicating whether this instance has a predecessor value.
        /// </summary>
        [YAXDontSerialize]
        public bool HasPredecessor { get { return this.actualVoltageRangeIndex > 0; } }

        /// <summary>
        /// Gets a boolean value indicating whether this instance has a successor value.
        /// </summary>
        [YAXDontSerialize]
        public bool HasSuccessor { get { return this.actualVoltageRangeIndex < this.voltageSteps.Count - 1; } }



        /// <summary>
        /// Initializes a new instance of the <see cref="VoltageResolutionInterval"/> class.
        /// </summary>
        public VoltageResolutionInterval() : this(100) { }      // 100 uV
        /// <summary>
        /// Steps must stay sorted ascending by microvolt value, because insertion and tie-breaking
        /// rely on that order. Item4 divides microvolts into Item3, for example 1000 for mV. Field
        /// initializers run before the constructor body, so the list is filled when the constructor
        /// searches it.
        /// </summary>
        private List<Tuple<int, string, string, int>> voltageSteps = new List<Tuple<int, string, string, int>>() {
            new Tuple<int, string, string, int>(1,       "1µV",   "µV", 1),
            new Tuple<int, string, string, int>(2,       "2µV",   "µV", 1),
            new Tuple<int, string, string, int>(5,       "5µV",   "µV", 1),
            new Tuple<int, string, string, int>(10,      "10µV",  "µV", 1),
            new Tuple<int, string, string, int>(20,      "20µV",  "µV", 1),
            new Tuple<int, string, string, int>(50,      "50µV",  "µV", 1),
            new Tuple<int, string, string, int>(100,     "100µV", "µV", 1),
            new Tuple<int, string, string, int>(200,     "200µV", "µV", 1),
            new Tuple<int, string, string, int>(500,     "500µV", "µV", 1),
            new Tuple<int, string, string, int>(1000,    "1mV",   "mV", 1000),
            new Tuple<int, string, string, int>(2000,    "2mV",   "mV", 1000),
            new Tuple<int, string, string, int>(5000,    "5mV",   "mV", 1000),
            new Tuple<int, string, string, int>(10000,   "10mV",  "mV", 1000),
            new Tuple<int, string, string, int>(20000,   "20mV",  "mV", 1000),
            new Tuple<int, string, string, int>(50000,   "50mV",  "mV", 1000),
            new Tuple<int, string, string, int>(100000,  "100mV", "mV", 1000),
            new Tuple<int, string, string, int>(200000,  "200mV", "mV", 1000),
            new Tuple<int, string, string, int>(500000,  "500mV", "mV", 1000),
            new Tuple<int, string, string, int>(1000000, "1V",    "V", 1000000),
            new Tuple<int, string, string, int>(2000000, "2V",    "V", 1000000),
            new Tuple<int, string, string, int>(5000000, "5V",    "V", 1000000)
        };
        public VoltageResolutionInterval(int voltageValueInMicrovolt)
        {
            int index = this.voltageSteps.FindIndex(e => e.Item1 == voltageValueInMicrovolt);
            // An unlisted value, for example 150, falls back to the 100 µV step at index 6.
            this.actualVoltageRangeIndex = index < 0 ? this.voltageSteps.FindIndex(e => e.Item1 == 100) : index;
        }
        /// <summary>
        /// Returns the selected step's description, for example "100µV" for a default instance.
        /// </summary>
        public override string ToString() { return this.ActualDescription; }
        /// <summary>
        /// Both operators change the operand itself and return that same instance, so x++ and ++x
        /// both leave x on the new step.
        /// </summary>
        public static VoltageResolutionInterval operator ++(VoltageResolutionInterval voltageResolution) { voltageResolution.Increment(); return voltageResolution; }
        public static VoltageResolutionInterval operator --(VoltageResolutionInterval voltageResolution) { voltageResolution.Decrement(); return voltageResolution; }
    }
}
