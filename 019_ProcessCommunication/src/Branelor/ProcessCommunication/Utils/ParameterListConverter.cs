using System;
using System.Collections.Generic;

namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Encodes and decodes the parameter list of a contract method, one type converter per parameter
    /// </summary>
    internal class ParameterListConverter
    {
        /// <summary>
        /// Index i holds the converter for parameter i, so this order fixes the wire layout for
        /// both Encode and Decode.
        /// </summary>
        private readonly List<ITypeConverter> converters;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="converters">Type converters in the order of the method parameters</param>
        public ParameterListConverter(List<ITypeConverter> converters)
        {
            this.converters = converters;
        }

        /// <summary>
        /// Number of parameters
        /// </summary>
        public int Count()
        {
            return converters.Count;
        }

        /// <summary>
        /// Encodes the parameters one after the other into a byte array
        /// </summary>
        /// <param name="parameters">Parameter values in the order of the method parameters</param>
        /// <returns>Encoded byte array</returns>
        /// <exception cref="ArgumentException">If the number of parameters does not match</exception>
        public byte[] Encode(object[] parameters)
        {
            // The count is checked before anything is encoded, so a mismatch never yields a
            // partial array.
            if (parameters.Length != converters.Count)
            {
                throw new ArgumentException("Expected " + converters.Count + " parameters, got " + parameters.Length, nameof(parameters));
            }

            var bytes = new List<byte>();
            // Encodings are concatenated with no separator or count, so Decode must run the same
            // converters in the same order and each converter must know its own length.
            for (int i = 0; i < converters.Count; i++)
            {
                bytes.AddRange(converters[i].Encode(parameters[i]));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Decodes the parameter list from a byte array
        /// </summary>
        /// <param name="array">Encoded array including parameter list</param>
        /// <param name="offset">Start index for decoding -> end index after decoding</param>
        /// <returns>Decoded parameters in the order of the method parameters</returns>
        public object[] Decode(byte[] array, ref int offset)
        {
            var result = new object[converters.Count];
            // Each converter moves offset past the bytes it consumed; the next one starts where
            // the previous one stopped.
            for (int i = 0; i < converters.Count; i++)
            {
                result[i] = converters[i].Decode(array, ref offset);
            }
            return result;
        }

        /// <summary>
        /// Tries to decode the parameter list from a byte array
        /// </summary>
        /// <param name="array">Encoded array including parameter list</param>
        /// <param name="offset">Start index for decoding -> end index after decoding</param>
        /// <param name="results">Decoded parameters, null if result is false</param>
        /// <returns>True: the array holds exactly the parameter list; False: it can't be decoded or bytes are left over</returns>
        public bool TryDecode(byte[] array, ref int offset, out object[] results)
        {
            // Any converter exception, such as one from a truncated array, is turned into false
            // here. The offset may already have advanced when false is returned.
            try
            {
                results = Decode(array, ref offset);
                // Bytes left over after the last parameter count as failure. With no converters, a
                // null or empty array at offset 0 gives true and an empty result.
                if (offset == (array?.Length ?? 0))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // This is reached both on an exception and on leftover bytes.
            results = null;
            return false;
        }
    }
}
