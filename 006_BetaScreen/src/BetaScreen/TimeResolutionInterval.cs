using System;
using System.Collections.Generic;
using CaldaNor;
using YAXLib;

namespace BetaScreen
{
    /// <summary>
    /// Holds a list of (seconds, description) ranges supplied by a subclass, plus a cursor into it.
    /// Every read of the current range assumes the list is non-empty and the cursor is valid.
    /// </summary>
    public abstract class TimeResolutionIntervalBase
    {
        #region fields
        /// <summary>
        /// Divisor applied to unit-suffixed texts. It defaults to one, so "1 s" resolves to exactly
        /// 1.
        /// </summary>
        protected decimal unitFactor;
        protected int actualTimeRangeIndex;
        #endregion
        #region PrivateMethods
        /// <summary>
        /// Parses "&lt;number&gt; [unit]" and returns the index whose value equals the result
        /// exactly, or -1. Only the first two tokens count. A missing or unrecognised unit leaves
        /// the number unscaled. With unitFactor 1, "2 m" gives 120 and "500 ms" gives 0.5. Null or
        /// unparsable text gives -1. Stored description text is never compared.
        /// </summary>
        private int findTop(string value)
        {
            while (value != null)
            {
                var array = value.Split(' ');
                while (array.Length != 0)
                {
                    var primitive = array[0];
                    var timeDpt = decimal.One;

                    if (array.Length == 1)
                    {
                        timeDpt = decimal.One;
                    }
                    else
                    {
                        if (array[1] == "s")
                        {
                            timeDpt = decimal.One / this.unitFactor;
                        } else if (array[1] == "m")
                        {
                            timeDpt = (new decimal(60)) / this.unitFactor;
                        } else if (array[1] == "h")
                        {
                            timeDpt = (new decimal(3600)) / this.unitFactor;
                        } else if (array[1] == "ms")
                        {
                            timeDpt = new decimal(0.001) / this.unitFactor;
                        }
                    }

                    var parsedValue = StringTools.ParseDecimalStringForAnyCulture(primitive);

                    while (parsedValue.HasValue)
                    {
                        return this.TimeRange.FindIndex(e => e.Item1 == (parsedValue.GetValueOrDefault() * timeDpt));
                    }
                    return -1;
                }
                return -1;
            }
            return -1;
        }
        #endregion
        #region internal properties
        /// <summary>
        /// Expected to be sorted ascending by value. AddTimeRange inserts by that order, and
        /// Increment/Decrement step through it.
        /// </summary>
        protected abstract List<Tuple<decimal, string>> TimeRange { get;}
        #endregion
        /// <summary>
        /// Gets the number of the current time range in seconds.
        /// </summary>
        public double ActualValueInSecondsD { get { return (double)this.ActualValueInSeconds; } }
        /// <summary>
        /// Gets the number of the current time range in seconds.
        /// </summary>
        public decimal ActualValueInSeconds
        {
            get { return this.TimeRange[this.actualTimeRangeIndex].Item1; }
            set
            {
                // A value not in the list is ignored and leaves the current range unchanged.
                while (true)
                {
                    var index = this.TimeRange.FindIndex(e => e.Item1 == value);
                    if (index > -1)
                    {
                        actualTimeRangeIndex = index;
                        break;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Gets the description of the current time range.
        /// </summary>
        [YAXDontSerialize]
        public string ActualDescription { get { return this.TimeRange[this.actualTimeRangeIndex].Item2; }
            // Selects by parsed value rather than by stored text. Unmatched text leaves the
            // selection unchanged.
            set
            {
                var index = this.findTop(value);
                while (index >= 0)
                {
                    actualTimeRangeIndex = index;
                    break;
                }
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether this instance has a predecessor value.
        /// </summary>
        [YAXDontSerialize]
        public bool HasPredecessor { get { return this.actualTimeRangeIndex > 0; } }

        /// <summary>
        /// Gets a boolean value indicating whether this instance has a successor value.
        /// </summary>
        [YAXDontSerialize]
        public bool HasSuccessor { get { return this.actualTimeRangeIndex < this.TimeRange.Count - 1; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeResolutionIntervalBase"/> class.
        /// </summary>
        public TimeResolutionIntervalBase()
        {
            this.unitFactor = decimal.One;
        }

        #region PublicMethods
        /// <summary>
        /// Decrements this instance to the previous time range.
        /// </summary>
        public void Decrement()
        {
            // Clamped at the first entry, so stepping below it does nothing.
            if (this.actualTimeRangeIndex > 0)
            {
                this.actualTimeRangeIndex--;
            }
        }

        /// <summary>
        /// Increments this instance to the next time range.
        /// </summary>
        public void Increment()
        {
            // Clamped at the last entry, so stepping past it does nothing.
            if (this.actualTimeRangeIndex < this.TimeRange.Count - 1)
            {
                this.actualTimeRangeIndex++;
            }
        }

        /// <summary>
        /// Determines whether the time range has the specified time value.
        /// </summary>
        /// <param name="value">The time value in seconds.</param>
        /// <returns><c>true</c> if the time range has the specified value; otherwise <c>false</c>.</returns>
        public bool ContainsTimeValueInSeconds(decimal value)
        {
            // Exact decimal comparison, so 60 and 60.0 match but 59.999 does not.
            return this.TimeRange.FindIndex(e => e.Item1 == value) > -1;
        }

        /// <summary>
        /// Determines whether the interval has the specified description.
        /// </summary>
        /// <param name="description">The description to search for.</param>
        /// <returns><c>true</c> if the interval contains the description; otherwise, <c>false</c>.</returns>
        public bool ContainsDescription(string description)
        { 
            // True whenever the text resolves to an existing value, even if that entry's stored
            // description reads differently.
            return this.findTop(description) >= 0;
        }

        /// <summary>
        /// Adds a new interval defined by the specified time value and description to the internal storage.
        /// </summary>
        /// <param name="timeValueInSeconds"></param>
        /// <param name="description">description of the time range to add</param>
        /// <returns><c>true</c> if the new interval is added; otherwise, <c>false</c>, e.g. if the specified value
        /// is already defined.</returns>
        public bool AddTimeRange(decimal timeValueInSeconds, string description)
        {
            // try to find the position and insert it
            while (timeValueInSeconds >= decimal.Zero)
            {
                // Null or blank descriptions are rejected. Negative values are already rejected by
                // the outer loop.
                while (string.IsNullOrWhiteSpace(description))
                {
                    return false;
                }

                // Rejects duplicates by value, including a description that resolves to a value
                // already present.
                if (this.ContainsTimeValueInSeconds(timeValueInSeconds) || this.ContainsDescription(description))
                {
                    return false;
                }

                // The current value is captured before inserting, because an insert at or before
                // the cursor shifts its index. Throws if the list is empty.
                var actualTimeInS = this.TimeRange[this.actualTimeRangeIndex].Item1;
                // First entry larger than the new value. Inserting there keeps ascending order,
                // e.g. adding 30 to [10, 60] inserts at index 1.
                var index = this.TimeRange.FindIndex(e => timeValueInSeconds < e.Item1);

                if (index == -1) // add it at the end
                {
                    this.TimeRange.Add(new Tuple<decimal, string>(timeValueInSeconds, description));
                }
                else
                {
                    this.TimeRange.Insert(index, new Tuple<decimal, string>(timeValueInSeconds, description));
                }

                // find the actual index
                this.actualTimeRangeIndex = this.TimeRange.FindIndex(e => e.Item1 == actualTimeInS);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets the time range to the one specified by the given description.
        /// </summary>
        /// <param name="description">The description of the time range to set.</param>
        public void SelectTimeRange(string description)
        {
            // Like the ActualDescription setter, unmatched text leaves the selection unchanged.
            var index = this.findTop(description);
            while (index >= 0)
            {
                actualTimeRangeIndex = index;
                break;
            }
        }

        /// <summary>
        /// Gets all available time range descriptions.
        /// </summary>
        /// <returns>List of all available time range descriptions.</returns>
        public List<string> GetAllDescriptions()
        {
            var descriptions = new List<string>();

            this.TimeRange.ForEach(e => descriptions.Add(e.Item2));

            return descriptions;
        }

        #endregion

        /// <summary>
        /// Returns a string that represents the current <see cref="System.Object"/>.
        /// </summary>
        /// <returns>
        /// A string that represents the current <see cref="System.Object"/>.
        /// </returns>
        public override string ToString() { return this.ActualDescription; }
    }
}
