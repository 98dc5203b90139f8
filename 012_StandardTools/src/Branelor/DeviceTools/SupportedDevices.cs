/*
 * Keeps an ordered list of (vendor ID, product ID) pairs that is filled by Add or AddRange and
 * read by enumeration. Duplicates are kept, and Clear empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Branelor.DeviceTools
{
  public class SupportedDevices : IEnumerable<Tuple<ushort, ushort>>
  {
    /// <summary>
    /// Item1 holds the vendor ID and Item2 the product ID, the order Add uses.
    /// </summary>
    readonly List<Tuple<ushort, ushort>> supportedDevices;


    public SupportedDevices()
    {
      supportedDevices = new List<Tuple<ushort, ushort>>();
    }


    public int Count
    {
      get
      {
        return supportedDevices.Count;
      }
    }


    public void Add(ushort vendorId, ushort productId)
    {
      supportedDevices.Add(Tuple.Create(vendorId, productId));
    }


    /// <summary>
    /// A null argument fails when foreach starts, and pairs are added one at a time, so entries
    /// added before a failure remain.
    /// </summary>
    public void AddRange(IEnumerable<Tuple<ushort, ushort>> deviceIDList)
    {
      foreach (var deviceID in deviceIDList)
      {
        supportedDevices.Add(deviceID);
      }
    }


    public void Clear()
    {
      supportedDevices.Clear();
    }


    public IEnumerator<Tuple<ushort, ushort>> GetEnumerator()
    {
      return supportedDevices.GetEnumerator();
    }


    /// <summary>
    /// The non-generic enumerator forwards to the generic one.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

}
