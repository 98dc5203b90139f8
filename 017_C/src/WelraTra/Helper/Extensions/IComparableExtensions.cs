using System;
using System.Collections.Generic;

namespace WelraTra.Helper.Extensions
{
    internal static class IComparableExtensions
    {
        #region Numeric is not defined

        //Numbers that are an edgecase are considered an undefined numeric number aka. 'NAN'.
        private static bool IsDefinedLong(long d) => d != long.MinValue && d != long.MaxValue;
        private static bool IsDefinedInt(int d) => d != int.MinValue && d != int.MaxValue;
        private static bool IsDefinedShort(short d) => d != short.MinValue && d != short.MaxValue;
        private static bool IsDefinedSByte(sbyte d) => d != sbyte.MinValue && d != sbyte.MaxValue;

        /// <summary>
        /// For unsigned types MinValue is 0, so a zero value is reported as undefined here and in
        /// the uint, ushort and byte checks.
        /// </summary>
        private static bool IsDefinedULong(ulong d) =>
            d != UInt64.MinValue && d != UInt64.MaxValue;

        private static bool IsDefinedUInt(uint d) => d != UInt32.MinValue && d != UInt32.MaxValue;

        private static bool IsDefinedUShort(ushort d) =>
            d != UInt16.MinValue && d != UInt16.MaxValue;

        private static bool IsDefinedByte(byte d) => d != Byte.MinValue && d != Byte.MaxValue;

        private static bool IsDefinedDecimal(decimal d) =>
            d != Decimal.MinValue && d != Decimal.MaxValue;

        /// <summary>
        /// Double also rejects both infinities and NaN; NaN needs IsNaN because NaN compares
        /// unequal to everything, so the two inequality tests alone would let it pass.
        /// </summary>
        private static bool IsDefinedDouble(double d) =>
            d != Double.MinValue && d != Double.MaxValue && !double.IsInfinity(d) && !double.IsNaN(d);

        private static bool IsDefinedFloat(float d) =>
            d != Single.MinValue && d != Single.MaxValue && !float.IsNaN(d);

        private static bool IsDefinedDateTime(DateTime d) =>
            d != DateTime.MinValue && d != DateTime.MaxValue;
        #endregion

        /// <summary>
        /// Keys are exact runtime types, so a boxed int matches typeof(int), but a boxed enum value
        /// reports its enum type and is not found.
        /// </summary>
        private static readonly IDictionary<Type, Func<IComparable, bool>> isDefinedDelegates =
            new Dictionary<Type, Func<IComparable, bool>>
            {
                {typeof(long), d => IsDefinedLong((long)d)},
                {typeof(int), d => IsDefinedInt((int)d)},
                {typeof(short), d => IsDefinedShort((short)d)},
                {typeof(sbyte), d => IsDefinedSByte((sbyte)d)},
                {typeof(ulong), d => IsDefinedULong((ulong)d)},
                {typeof(uint), d => IsDefinedUInt((uint)d)},
                {typeof(ushort), d => IsDefinedUShort((ushort)d)},
                {typeof(byte), d => IsDefinedByte((byte)d)},
                {typeof(decimal), d => IsDefinedDecimal((decimal)d)},
                {typeof(double), d => IsDefinedDouble((double)d)},
                {typeof(float), d => IsDefinedFloat((float)d)},
                {typeof(DateTime), d => IsDefinedDateTime((DateTime)d)}
            };

        /// <summary>
        /// False for null and for an edge value of the numeric type (MinValue, MaxValue, NaN, infinity).
        /// </summary>
        public static bool IsDefined(this IComparable value)
        {
            if (value == null)
            {
                return false;
            }

            Func<IComparable, bool> isDefined;
            // A type missing from the dictionary, such as string or TimeSpan, counts as defined;
            // e.g. a boxed 5 runs IsDefinedInt and gives true, while int.MaxValue gives false.
            return !isDefinedDelegates.TryGetValue(value.GetType(), out isDefined) || isDefined(value);
        }

        /// <summary>
        /// The value as double; a DateTime gives its ticks.
        /// </summary>
        public static double ToDouble(this IComparable value)
        {
            if (value is DateTime)
            {
                // Ticks count 100-nanosecond intervals, so two values one day apart differ by
                // 864,000,000,000.
                return ((DateTime)value).Ticks;
            }

            // Invariant culture means a string such as "1.5" parses with a dot separator whatever
            // the machine culture is.
            return System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
