/*
 * BaseTypeConverter turns any exception from Encode or Decode into a false result from the Try
 * methods. The concrete converters map int, double, long, string and bool values onto the
 * ByteConverter layouts, and Guid onto its own 16 raw bytes. Every decoder advances the shared
 * offset by the size it consumed.
 */
using System;

namespace Branelor.ProcessCommunication.Utils
{
    public abstract class BaseTypeConverter : ITypeConverter
    {
        /// <summary>
        /// Any exception, whether a bad cast, an overflow or a null value, yields false with a null
        /// array.
        /// </summary>
        public bool TryEncode(object parameter, out byte[] array)
        {
            try
            {
                array = Encode(parameter);
                return true;
            }
            catch (Exception)
            {
                array = null;
            }
            return false;
        }

        public abstract byte[] Encode(object parameter);

        /// <summary>
        /// The ByteConverter readers and GuidConverter advance offset only after a successful read,
        /// so a failed decode leaves offset where it was.
        /// </summary>
        public bool TryDecode(byte[] array, ref int offset, out object result)
        {
            try
            {
                result = Decode(array, ref offset);
                return true;
            }
            catch (Exception)
            {
                result = null;
            }
            return false;
        }

        public abstract object Decode(byte[] array, ref int offset);
    }


    internal class IntConverter : BaseTypeConverter
    {
        public override byte[] Encode(object parameter)
        {
            // Convert.ToInt32 accepts other numeric types and numeric strings. For example, a
            // boxed long 5 encodes as 4 bytes, while 5000000000 throws OverflowException, which
            // TryEncode reports as false.
            return ByteConverter.IntToArray(Convert.ToInt32(parameter));
        }

        public override object Decode(byte[] array, ref int offset)
        {
            return ByteConverter.ArrayToInt(array, ref offset);
        }
    }

    internal class DoubleConverter : BaseTypeConverter
    {
        public override byte[] Encode(object parameter)
        {
            return ByteConverter.DoubleToArray(Convert.ToDouble(parameter));
        }

        public override object Decode(byte[] array, ref int offset)
        {
            return ByteConverter.ArrayToDouble(array, ref offset);
        }
    }

    internal class LongConverter : BaseTypeConverter
    {
        public override byte[] Encode(object parameter)
        {
            return ByteConverter.LongToArray(Convert.ToInt64(parameter));
        }

        public override object Decode(byte[] array, ref int offset)
        {
            return ByteConverter.ArrayToLong(array, ref offset);
        }
    }

    internal class StringConverter : BaseTypeConverter
    {
        public override byte[] Encode(object parameter)
        {
            // Convert.ToString turns null into an empty string, so null encodes as a zero length
            // prefix and decodes as "" rather than null.
            return ByteConverter.StringToArray(Convert.ToString(parameter));
        }

        public override object Decode(byte[] array, ref int offset)
        {
            return ByteConverter.ArrayToString(array, ref offset);
        }
    }

    internal class BoolConverter : BaseTypeConverter
    {
        public override byte[] Encode(object parameter)
        {
            // One byte is written, and ArrayToBool reads any nonzero byte back as true.
            return ByteConverter.BoolToArray(Convert.ToBoolean(parameter));
        }

        public override object Decode(byte[] array, ref int offset)
        {
            return ByteConverter.ArrayToBool(array, ref offset);
        }
    }

    internal class GuidConverter : BaseTypeConverter
    {
        private const int guidSize = 16;

        public override byte[] Encode(object parameter)
        {
            // The cast needs a boxed Guid; any other type throws InvalidCastException. No length
            // prefix is written.
            return ((Guid)parameter).ToByteArray();
        }

        public override object Decode(byte[] array, ref int offset)
        {
            var bytes = new byte[guidSize];
            // Exactly 16 bytes must remain after offset, or BlockCopy throws.
            Buffer.BlockCopy(array, offset, bytes, 0, guidSize);
            offset += guidSize;
            return new Guid(bytes);
        }
    }
}
