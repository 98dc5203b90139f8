namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// Base class of TCP and pipe client/server configurations.
    /// A server can have multiple clients and a client can connect to multiple servers.
    /// Every pair of client and server uses a separate channel/socket whereas the client and the server can also use a
    /// shared channel for communication in the other direction - or they also can use an other client-server channel for
    /// that.
    /// 
    /// Every connected client has its' own server instance.
    /// Every client, that has sucessfully connected to any server, has an own instance.
    /// As soon a client disconnects, the server instance is destroyded.
    /// </summary>
    /// <typeparam name="T">Type of endpoint of the chain client-server. 2 endpoints are needed: one for the client and
    /// one for the server.</typeparam>
    public abstract class BaseClientServerConfig<T> where T: class, IEndpoint
    {
        /// <summary>
        /// Not read anywhere in this class; it can be changed after construction, unlike IsServer
        /// and MaxNumInstances.
        /// </summary>
        public string SoftwareName { get; set; }

        /// <summary>
        /// Fixed at construction. The factory passes it to the pipe or TCP wrapper, so it decides
        /// which side of the channel is opened.
        /// </summary>
        public bool IsServer { get; }

        /// <summary>
        /// Maximum number of possible endpoints = maximum number of clients
        /// </summary>
        public int MaxNumInstances { get; }


        /// <summary>
        /// outgoing channel = endpoint of the incoming channel of the serrver
        /// </summary>
        public T IncomingEndpoint { get; set; }

        /// <summary>
        /// incoming channel = endpoint of the outgoing channel of the serrver
        /// </summary>
        public T OutgoingEndpoint { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="softwareName">Softwarename of your own software</param>
        /// <param name="isServer">Must be set to "true" when this client shoud use a server interface!</param>
        /// <param name="maxNumInstances">Maximum number of possible endpoints = maximum number of clients</param>
        protected BaseClientServerConfig(string softwareName, bool isServer, int maxNumInstances = 1)
        {
            SoftwareName = softwareName;
            this.IsServer = isServer;
            // Defaults to 1. Only the pipe wrapper receives this value from the factory; the TCP
            // wrapper is built without it.
            this.MaxNumInstances = maxNumInstances;
        }
    }
}
