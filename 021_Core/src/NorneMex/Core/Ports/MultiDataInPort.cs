/*
 * Input port that accepts several connections but refuses a second connection from the same output
 * port.
 */
namespace NorneMex.Core.Ports
{
    using System;

    using Instruments.Accessories;
    using Instruments.Contracts;
    using Branelor.DataStream;
    using CaldaNor;
    using Streams;

    internal class MultiDataInPort : DataInPort
    {
        public MultiDataInPort(PortID portID, EnPortMultiplicity multiplicity) : base(portID, multiplicity)
        {
        }

        /// <summary>
        /// Compares outPort's ID with the origin recorded in each attached stream setting; for
        /// example, a port holding streams from A and B rejects A but accepts C.
        /// </summary>
        public override ResultTuple CanConnectToOutPort(Port outPort)
        {
            foreach (StreamSettings stream in this.InPortStreamSettings)
            {
                if (stream.OriginPortID.Equals(outPort.ID))
                {
                    return ResultTuple.CreateFailTuple("Cannot connect to the same port twice");
                }
            }
            return ResultTuple.CreateOkTuple();
        }
    }
}
