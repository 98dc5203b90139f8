/*
 * Holds one instrument read from a file: its identifier plus raw data and settings XML text, each
 * null when absent.
 */
using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.Persistance
{
    class InstrumentSettingsInfo
    {
        public InstrumentIdentifier InstrumentID { get; set; }
        public string InstrumentData { get; set; }
        public string SettingsData { get; set; }
    }
}
