/*
 * Chooses the transport wrapper for a configuration by comparing the endpoint type argument. Pipe
 * endpoints get a PipeWrapper sized by MaxNumInstances, TCP endpoints get a TcpWrapper that only
 * needs IsServer, and any other type throws ArgumentException.
 */
using System;

namespace Branelor.ProcessCommunication
{
    internal static class CommunicationInterfaceFactory
    {
        public static ICommunicationInterface<TEndpoint> CreateInterface<TEndpoint>(
            BaseClientServerConfig<TEndpoint> config) where TEndpoint : class, IEndpoint
        {
            if (typeof(TEndpoint) == typeof(Pipes.PipeEndpoint))
            {
                return new Pipes.PipeWrapper(config.IsServer, config.MaxNumInstances) as ICommunicationInterface<TEndpoint>;
            }
            else if (typeof(TEndpoint) == typeof(TCP.TcpEndpoint))
            {
                return new TCP.TcpWrapper(config.IsServer) as ICommunicationInterface<TEndpoint>;
            }
            throw new System.ArgumentException("invalid type");
        }
    }
}
