/*
 * InfoProtocol holds a protocol name and version. The interface attribute carries the same pair,
 * and ExtractProtocolInfo copies it into an InfoProtocol.
 */
using System;
namespace Branelor.ProcessCommunication {

    public class InfoProtocol {
        public InfoProtocol(string protocolName, int protocolVersion) {
            ProtocolName = protocolName;
            ProtocolVersion = protocolVersion;
        }

        public string ProtocolName { get; }
        public int ProtocolVersion { get; }
    }

    /// <summary>
    /// A handler type must implement exactly one interface carrying this attribute, or
    /// CheckContract fails.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
    public class BranelorCommunicationContractAttribute : Attribute
    {  
        public BranelorCommunicationContractAttribute(string protocolName, int protocolVersion) {
            ProtocolName = protocolName;
            ProtocolVersion = protocolVersion;
        }

        public string ProtocolName { get; }
        public int ProtocolVersion { get; }
    }
}
