/*
 * Describes one digital output bit as a mutable class and converts it to a serializable struct
 * whose setters are private.
 */
using System;

namespace GalteLio.Parameter;

/// <summary>
/// Helper class represeent a Bit for transmission of digital information
/// </summary>
public class BitInfo
{

    /// <summary>
    /// For serialization
    /// </summary>
    public BitInfo()
    {

    }

    public BitInfo(int bit, int virtualVirtualDevice, EnDigitalOutInstrument digitalOutInstrument)
    {
        Bit = bit;
        VirtualVirtualDevice = virtualVirtualDevice;
        DigitalOutInstrument = digitalOutInstrument;
    }

    public int Bit { get; set; }

    public int VirtualVirtualDevice { get; set; }

    public EnDigitalOutInstrument DigitalOutInstrument { get; set; }

    /// <summary>
    /// The struct is a value copy, so later changes to this object do not reach a struct already
    /// returned.
    /// </summary>
    public StructBitInfo GetStruct()
    {
        return new StructBitInfo(Bit, VirtualVirtualDevice, DigitalOutInstrument);
    }
}

/// <summary>
///  Serializable helper struct
/// </summary>
[Serializable]
public struct StructBitInfo
{
    /// <summary>
    /// Chaining to this() zero-initializes the struct before the auto-property setters run.
    /// </summary>
    public StructBitInfo(int bit, int virtualVirtualDevice, EnDigitalOutInstrument digitalOutInstrument):this()
    {
        Bit = bit;
        VirtualVirtualDevice = virtualVirtualDevice;
        DigtialOutInstrument = digitalOutInstrument;
    }

    public int Bit { get; private set; }

    public int VirtualVirtualDevice { get; private set; }

    public EnDigitalOutInstrument DigtialOutInstrument { get; private set; }
}
