// Stand-in for an entry of the USB device list of the Branelor.Usb device library (a vendor library
// no registry serves), written from this project's callers: the device list hands one out for a
// device ID and the device classes open the device by it. There is no USB device here.

namespace Branelor.Usb
{
    /// <summary>
    /// One device of the USB device list, by which a device is opened.
    /// </summary>
    public class CBranelorUsbListEntryNet
    {
    }
}
