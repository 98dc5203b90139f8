using System;
using System.Reflection;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Hands out the <see cref="IMath{T}"/> of a value type: its MinValue and MaxValue.
    /// </summary>
    internal static class GenericMathFactory
    {
        public static IMath<T> For<T>()
        {
            return new TypeMath<T>();
        }

        public static IMath<T> CreateMath<T>()
        {
            return For<T>();
        }

        /// <summary>
        /// Reads the public static MinValue and MaxValue fields of <typeparamref name="T"/>
        /// (all numeric types, DateTime, TimeSpan); other types get their default.
        /// </summary>
        private sealed class TypeMath<T> : IMath<T>
        {
            public TypeMath()
            {
                this.MinValue = GetField("MinValue");
                this.MaxValue = GetField("MaxValue");
            }

            public T MinValue { get; private set; }

            public T MaxValue { get; private set; }

            private static T GetField(string name)
            {
                var field = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static);
                return field != null && field.FieldType == typeof(T) ? (T)field.GetValue(null) : default(T);
            }
        }
    }
}
