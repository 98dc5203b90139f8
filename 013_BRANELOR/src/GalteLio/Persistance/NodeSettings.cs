/*
 * Links an instrument identifier to its node position. YAXLib writes Version, which the
 * constructor fixes at 1, as an attribute of the class element.
 */
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using YAXLib;

namespace GalteLio.Persistance
{
    public class NodeSettings
    {
        [YAXAttributeForClass]
        public int Version { get; private set; }

        public InstrumentIdentifier InstrumentID { get; set; }
        public NodePosition NodePosition { get; set; }
        
        public NodeSettings()
        {
            Version = 1;
        }
    }
}
