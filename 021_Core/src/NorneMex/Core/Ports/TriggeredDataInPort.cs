/*
 * Declares an internal DataInPort subclass that only forwards its constructor arguments.
 */
namespace NorneMex.Core.Ports
{
    internal class TriggeredDataInPort : DataInPort
    {
        public TriggeredDataInPort(PortID portID, EnPortMultiplicity multiplicity) : base(portID, multiplicity)
        {
        }
    }
}
