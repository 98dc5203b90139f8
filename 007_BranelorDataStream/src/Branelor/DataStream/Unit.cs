using System;

namespace Branelor.DataStream
{
    public class Unit
    {
        /// <summary>
        /// Both properties feed GetHashCode. Changing them while a Unit is a key in a hash
        /// collection makes that entry unreachable.
        /// </summary>
        public enUnit Type { get; set; }
        public int Exponent { get; set; }

        public Unit(enUnit type, int exponent)
        {
            Type = type;
            Exponent = exponent;
        }

        public Unit(Unit unit)
        {
            Type = unit.Type;
            Exponent = unit.Exponent;
        }

        public Unit()
        {
            Type = enUnit.NoUnit;
            Exponent = 0;
        }

        /// <summary>
        /// Return the SI unit as a string.
        /// </summary>
        public override string ToString()
        {
            string prefix;

            // Only the listed exponents get a prefix. Any other exponent prints without one, so
            // exponent 2 looks the same as 0.
            switch (Exponent)
            {
                case  -12:  prefix = "p"; break;
                case  -9:   prefix = "n"; break;
                case  -6:   prefix = "µ"; break;
                case  -3:   prefix = "m"; break;
                case   0:   prefix = ""; break;
                case   3:   prefix = "k"; break;
                case   6:   prefix = "M"; break;
                default:    prefix = ""; break;
            }

            return prefix + Type.ToString();
        }

        /// <summary>
        /// Checks if the class is identical to the obj
        /// </summary>
        /// <param name="obj">Unit reference class</param>
        /// <returns>Returns true if identical else false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Unit unit = obj as Unit;

            // The cast to object keeps this comparison off the overloaded == operator.
            if (unit == (object)null)
                return false;
                
            if (Type == unit.Type)
                return Exponent == unit.Exponent;

            return false;
        }

        /// <summary>
        /// Checks if the class is identical to the unit
        /// </summary>
        /// <param name="unit">Unit reference class</param>
        /// <returns>Returns true if identical else false.</returns>
        public bool Equals(Unit unit)
        {
            // This uses the overloaded == operator, which returns false for null without
            // recursing.
            if (unit == null)
                return false;

            if (Type == unit.Type)
                return Exponent == unit.Exponent;

            return false;
        }

        /// <summary>
        /// Calculates the hash code for the object.
        /// </summary>
        /// <returns>Returns the hash code</returns>
        public override int GetHashCode()
        {
            // Units that are equal share Type and Exponent, so they always hash alike.
            return Type.GetHashCode() ^ Exponent;
        }

        /// <summary>
        /// Operator == checks if the units are identical.
        /// </summary>
        /// <param name="unit1"></param>
        /// <param name="unit2"></param>
        /// <returns>Returns true if identical else false</returns>
        public static bool operator ==(Unit unit1, Unit unit2)
        {
            // Covers the same instance and two nulls, which compare equal.
            if(object.ReferenceEquals(unit1, unit2))
                return true;

            // The casts to object keep these null checks from calling this operator again.
            if ((object)unit1 == null || (object)unit2 == null)
                return false;

            if (unit1.Type == unit2.Type)
                return unit1.Exponent == unit2.Exponent;

            return false;
        }

        /// <summary>
        /// Operator != checks if the units are not identical.
        /// </summary>
        /// <param name="unit1"></param>
        /// <param name="unit2"></param>
        /// <returns>Returns true if not identical else false</returns>
        public static bool operator !=(Unit unit1, Unit unit2)
        {
            return !(unit1 == unit2);
        }
    }
}
