using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.ProcessCommunication.Utils
{
  /// <summary>
  /// Interface for type converters
  /// </summary>
  public interface ITypeConverter
  {
    /// <summary>
    /// Encodes parameter to byte array
    /// </summary>
    /// <param name="parameter">List of parameters</param>
    /// <returns>Encoded byte array</returns>
    /// <exception cref="ArgumentException">If object's type is not supported</exception>
    byte[] Encode(object parameter);

    /// <summary>
    /// Tries to encode parameter to byte array
    /// </summary>
    /// <param name="parameter">List of parameters</param>
    /// <param name="array">Encoded byte array, undefined if result is false</param>
    /// <returns>True: Encode succeeded; False: Encode failed due to unsupported parameter type</returns>
    bool TryEncode(object parameter, out byte[] array);

    /// <summary>
    /// Decodes parameter from byte array
    /// </summary>
    /// <param name="array">Encoded array including parameter list</param>
    /// <param name="offset">Offset in byte array: Start index for decoding -> end index after decoding</param>
    /// <returns>Decoded parameter</returns>
    /// <exception cref="ArgumentException">If object's type is not supported</exception>
    object Decode(byte[] array, ref int offset);

    /// <summary>
    /// Tries to decode parameter from byte array
    /// </summary>
    /// <param name="array">Encoded array including parameter list</param>
    /// <param name="offset">Offset in byte array: Start index for decoding -> end index after decoding</param>
    /// <param name="result">Decoded parameter</param>
    /// <returns>True: Decode succeeded; False: Decode failed due to unsupported parameter type</returns>
    bool TryDecode(byte[] array, ref int offset, out object result);
  }
}
