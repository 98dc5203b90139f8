/*
 * Static helpers that turn primitives into bytes and back with BitConverter, in the machine's
 * native byte order. Each reader reads at offset and advances it by the size consumed: 1 for bool,
 * 4 for int and enum, 8 for long and double. Strings are UTF-16 with a 4-byte prefix counting
 * bytes. The readers and writers must be used in matching pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Branelor.ProcessCommunication.Utils
{
    internal static class ByteConverter
    {
        /// <summary>
        /// UnicodeEncoding defaults to little-endian UTF-16, and GetBytes emits no byte order mark.
        /// </summary>
        static UnicodeEncoding encoding = new UnicodeEncoding();

        public static string ArrayToString(byte[] array, ref int offset)
        {
            var length = BitConverter.ToInt32(array, offset);
            // The prefix is checked against the bytes left after it. For example, with a 10-byte
            // array at offset 0, a length of 6 passes and moves offset to 10, while a length of 8
            // exceeds the 6 remaining bytes and throws. Negative lengths are rejected too.
            if (length < 0 || length > array.Length - offset - 4)
            {
                throw new ArgumentOutOfRangeException(nameof(array), length, "String length exceeds the available data");
            }
            var result = new byte[length];
            Buffer.BlockCopy(array, offset + 4, result, 0, length);
            offset += 4 + length;
            return encoding.GetString(result);
        }

        public static byte[] StringToArray(string s)
        {
            var list = new List<byte>();
            var bytes = encoding.GetBytes(s);
            // The prefix counts bytes, not characters, so "ab" gets a prefix of 4 and a total of 8
            // bytes.
            list.AddRange(BitConverter.GetBytes(bytes.Length));
            list.AddRange(bytes);
            return list.ToArray();
        }

        public static bool ArrayToBool(byte[] array, ref int offset)
        {
            var value = BitConverter.ToBoolean(array, offset);
            offset += 1;
            return value;
        }

        public static byte[] BoolToArray(bool value)
        {
            return BitConverter.GetBytes(value);
        }

        public static int ArrayToInt(byte[] array, ref int offset)
        {
            var value = BitConverter.ToInt32(array, offset);
            offset += 4;
            return value;
        }

        public static byte[] IntToArray(int value)
        {
            return BitConverter.GetBytes(value);
        }
        public static long ArrayToLong(byte[] array, ref int offset)
        {
            var value = BitConverter.ToInt64(array, offset);
            offset += 8;
            return value;
        }

        public static byte[] LongToArray(long value)
        {
            return BitConverter.GetBytes(value);
        }

        public static double ArrayToDouble(byte[] array, ref int offset)
        {
            var value = BitConverter.ToDouble(array, offset);
            offset += 8;
            return value;
        }

        public static byte[] DoubleToArray(double value)
        {
            return BitConverter.GetBytes(value);
        }

        public static T ArrayToEnum<T>(byte[] array, ref int offset)
        {
            var intValue = BitConverter.ToInt32(array, offset);
            // Enum.ToObject accepts any integer, so values not defined in the enum still decode.
            var value = (T)Enum.ToObject(typeof(T), intValue);
            offset += 4;
            return value;
        }

        public static byte[] EnumToArray<T>(T value)
        {
            // Enums are always written as 4 bytes. An enum value outside the int range throws
            // OverflowException.
            return BitConverter.GetBytes(Convert.ToInt32(value));
        }

    }
}
