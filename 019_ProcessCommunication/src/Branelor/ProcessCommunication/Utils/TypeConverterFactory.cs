using System;

namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Provides the type converter for a parameter type of a communication contract
    /// </summary>
    internal static class TypeConverterFactory
    {
        /// <summary>
        /// Gets the converter for a parameter type
        /// </summary>
        /// <param name="type">Parameter type</param>
        /// <returns>Type converter</returns>
        /// <exception cref="ArgumentException">If the type is not supported</exception>
        public static ITypeConverter GetConverterForType(Type type)
        {
            // Only an exact type match counts, so nullable, enum, array or derived types fall
            // through to the exception. Every call returns a new converter instance.
            if (type == typeof(int))
            {
                return new IntConverter();
            }
            if (type == typeof(double))
            {
                return new DoubleConverter();
            }
            if (type == typeof(long))
            {
                return new LongConverter();
            }
            if (type == typeof(string))
            {
                return new StringConverter();
            }
            if (type == typeof(bool))
            {
                return new BoolConverter();
            }
            if (type == typeof(Guid))
            {
                return new GuidConverter();
            }
            throw new ArgumentException("Parameter type " + type.FullName + " is not supported in the communication contract", nameof(type));
        }
    }
}
