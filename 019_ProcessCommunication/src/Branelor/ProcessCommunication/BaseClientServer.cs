/*
 * Links a BaseCommunicator to a remote peer over two communication interfaces, one used only for
 * reading and one only for writing. Commands and data raised by the communicator become packets in
 * a send queue, whose callback writes them out. A long-running read loop feeds incoming packets
 * into a receive queue, whose callback hands them back to the communicator. Start closes any
 * earlier session, waits for a pending attempt, recreates the cancellation sources, initializes
 * both interfaces and awaits the derived ConnectAsync, which can use the handshake helpers and
 * StartReadThread. Errors go through SignalError to local listeners, the communicator and,
 * optionally, the peer as an error packet.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Branelor.DataStream;
using Branelor.ProcessCommunication.Streams;


namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// T is the endpoint type that CommunicationInterfaceFactory uses to build both interfaces from
    /// the shared config.
    /// </summary>
    public abstract class BaseClientServer<T> : IDisposable, IClientServer where T : class, IEndpoint
    {
        /// <summary>
        /// Carries a watchdog report from one of the two packet queues; IsIncomingQueue is true for
        /// the receive queue and false for the send queue.
        /// </summary>
        public class QueueSizeEventArgs : EventArgs
        {
            public QueueSizeEventArgs(bool isIncoming, long queueSize)
            {
                IsIncomingQueue = isIncoming;
                QueueSize       = queueSize;
            }

            public bool IsIncomingQueue { get; }
            public long QueueSize       { get; }
        }

        /// <summary>
        /// Holds both endpoints; Start overwrites their ServerHostName on every call.
        /// </summary>
        private readonly BaseClientServerConfig<T> config;
        private          bool                      disposed;

        //Incoming and outgoing communication interfaces
        internal ICommunicationInterface<T> interfaceIn;
        /// <summary>
        /// interfaceIn is only read from (handshake and read loop) and interfaceOut only written
        /// to; both report errors and state to this class.
        /// </summary>
        internal ICommunicationInterface<T> interfaceOut;

        //TX and RX thread control
        private volatile bool readThreadRunning;
        /// <summary>
        /// Set only by Dispose, after which SignalError returns at once, so shutdown failures are
        /// neither raised nor sent.
        /// </summary>
        protected          bool suppressErrors;
        /// <summary>
        /// Set true by Close and Dispose and false by Start; this class never reads it, but it is
        /// protected so derived connect logic can observe it.
        /// </summary>
        protected volatile bool stopConnecting;

        //Shutdown and closure
        private ManualResetEvent waitReadThreadStop;       //Wait for the reader thread to shut down

        /// <summary>
        /// Starts signaled so the first Start or Close does not block; Start resets it for the
        /// length of one connection attempt and sets it again once the result is known.
        /// </summary>
        private ManualResetEvent waitConnectFinish; //Wait till a connection attempt to the server is finished

        //Cancellation Token for controlling async IO operations
        protected CancellationTokenSource ctsIncoming;
        /// <summary>
        /// Both sources are replaced on each Start; StopReadThread also replaces ctsIncoming so
        /// later reads are not cancelled at once.
        /// </summary>
        protected CancellationTokenSource ctsOutgoing;


        private readonly BaseCommunicator commandInterface;
        private DataQueue<Packet>         packetQueueSend;
        private DataQueue<Packet>         packetQueueReceive;

        /// <summary>
        /// Counts consecutive failed writes; a successful OnSendPacket call sets it back to zero.
        /// </summary>
        private int sendRetryCount;

        /// <summary>
        /// Both queues are started here, before any connection exists, so queued packets are
        /// dispatched immediately and WritePacket drops them while the link is down.
        /// </summary>
        protected BaseClientServer(BaseCommunicator commandInterface, BaseClientServerConfig<T> config)
        {
            this.commandInterface                           =  commandInterface;
            this.commandInterface.EvtSendCommand            += OnSendCommand;
            this.commandInterface.EvtSendData               += OnSendData;

            this.config                     =  config;

            packetQueueSend                 =  new DataQueue<Packet>();
            packetQueueSend.EvtData         += OnSendPacket;
            packetQueueSend.EvtWatchdog     += OnSendWatchdog;
            packetQueueSend.Start();

            packetQueueReceive              =  new DataQueue<Packet>();
            packetQueueReceive.EvtData      += OnReceivePacket;
            packetQueueReceive.EvtWatchdog  += OnReceiveWatchdog;
            packetQueueReceive.Start();

            // The accepted minimum defaults to this side's own protocol version, so a peer with a
            // lower version is rejected unless the property is lowered.
            MinimumProtocolVersion      =  commandInterface.ProtocolInfo.ProtocolVersion;
            
            interfaceIn                 =  CommunicationInterfaceFactory.CreateInterface<T>(config);
            interfaceIn.EvtEvent        += OnIncomingEvent;
            interfaceIn.EvtState        += OnState;

            interfaceOut                =  CommunicationInterfaceFactory.CreateInterface<T>(config);
            interfaceOut.EvtEvent       += OnOutgoingEvent;
            interfaceOut.EvtState       += OnState;

            waitReadThreadStop          =  new ManualResetEvent(false);
            waitConnectFinish           =  new ManualResetEvent(true);
        }


        //Event for receive buffer size
        public event EventHandler<QueueSizeEventArgs> EvtQueueSize;

        public event EventHandler<ErrorEventArgs> EvtError;

        public int MinimumProtocolVersion { get; set; }

        public event EventHandler<StateEventArgs> EvtState;

        protected void SignalState(enState state)
        {
            EvtState?.Invoke(this, new StateEventArgs(state));
        }

        /// <summary>
        /// Either interface dropping clears the host name, but Disconnected is raised only once
        /// both are down; Connected is raised by Start, not here.
        /// </summary>
        private void OnState(object sender, CommunicationInterfaceStateEventArgs e)
        {
            if (e.State == enState.Disconnected)
                ConnectedHostname = "";

            if (interfaceIn.State  == enState.Disconnected && 
                interfaceOut.State == enState.Disconnected)
                    SignalState(enState.Disconnected);
        }

        private void OnReceiveWatchdog(object sender, DataQueueWatchdog e)
        {
            EvtQueueSize?.Invoke(this, new QueueSizeEventArgs(true, e.DataQueueSize));
        }

        private void OnSendWatchdog(object sender, DataQueueWatchdog e)
        {
            EvtQueueSize?.Invoke(this, new QueueSizeEventArgs(false, e.DataQueueSize));
        }

        private void OnOutgoingEvent(object sender, CommunicationInterfaceEventEventArgs e)
        {
            SignalError(enErrorCode.ConnectionError, "Error from outgoing interface: " + e.Message);
        }

        private void OnIncomingEvent(object sender, CommunicationInterfaceEventEventArgs e)
        {
            SignalError(enErrorCode.ConnectionError, "Error from incoming interface: " + e.Message);
        }

        /// <summary>
        /// Queues the error packet first, then raises the local event and informs the communicator.
        /// Errors that came from the peer pass sendError false, so the two sides do not answer each
        /// other's error packets indefinitely.
        /// </summary>
        protected void SignalError(enErrorCode errorCode, string message, bool sendError = true)
        {
            if (suppressErrors)
                return;

            //Send error packet to remote peer
            if (sendError)
            {
                var packet = GenerateErrorPacket(errorCode, message);
                packetQueueSend.Add(packet);
            }

            EvtError?.Invoke(this, new ErrorEventArgs(errorCode, message));
            commandInterface.SignalError(new ErrorEventArgs(errorCode, message));
        }

        //Callback that gets called when there is data to send
        private void OnSendData(object sender, BaseCommunicator.DataEventArgs e)
        {
            var p = CreateDataPacket(e.DataID, e.Payload, e.Converter?.ParameterConverter);
            packetQueueSend.Add(p);
        }

        internal void AddPacketToSendQueue(Packet packet)
        {
            packetQueueSend.Add(packet);
        }

        //Callback that gets called from packet queue receiver
        private void OnReceivePacket(object sender, Packet e)
        {
            ProcessPacket(e);
        }

        /// <summary>
        /// Parameters are encoded only when there is at least one and a converter exists; otherwise
        /// the packet keeps whatever the factory gave it.
        /// </summary>
        private static CommandPacket CreateCommandPacket(string command, object[] parameters, Utils.ParameterListConverter converter)
        {
            var p = (CommandPacket)PacketFactory.CreateNew(Packet.enPacketType.Command);
            p.Command = command;
            if (parameters?.Length > 0 && converter != null)
            {
                p.Parameters = converter.Encode(parameters);
            }
            return p;
        }

        private static DataPacket CreateDataPacket(int id, object payload, Utils.ParameterListConverter converter)
        {
            var p = (DataPacket)PacketFactory.CreateNew(Packet.enPacketType.Data);
            p.DataID  = id;
            // The single payload is wrapped in a one-element array so the same list converter used
            // for command parameters can encode it.
            p.Payload = converter.Encode(new[] { payload });
            return p;
        }

        

        /// <summary>
        /// Runs from the receive queue callback. Handshakes are ignored here because
        /// ReadHandshakePacket consumes them straight from the interface before the read loop
        /// starts; an unknown packet type throws.
        /// </summary>
        private void ProcessPacket(Packet p)
        {
            switch (p.PacketType)
            {
                case Packet.enPacketType.Undefined:
                case Packet.enPacketType.Handshake:   //Handshake gets processed directly
                    break;
                case Packet.enPacketType.Data:
                    ProcessDataPacket((DataPacket)p);
                    break;
                case Packet.enPacketType.Command:
                    ProcessCommandPacket((CommandPacket)p);
                    break;
                case Packet.enPacketType.Error:
                    ProcessErrorPacket((ErrorPacket)p);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        

        private Packet GenerateErrorPacket(enErrorCode errorCode, string message)
        {
            var p             = (ErrorPacket)PacketFactory.CreateNew(Packet.enPacketType.Error);
            p.ErrorCode = errorCode;
            p.Message   = message;
            return p;
        }

        private void ProcessErrorPacket(ErrorPacket p)
        {
            SignalError(p.ErrorCode, p.Message, false);
        }

        /// <summary>
        /// A false return and an exception are treated alike, giving one CommandExecuteError that
        /// is also sent to the peer, e.g. "Unable to execute callback X: " followed by the
        /// exception message.
        /// </summary>
        private void ProcessCommandPacket(CommandPacket p)
        {
            string error    = "Unable to execute callback " + p.Command;
            bool   execOkay;
            try
            {
                execOkay = commandInterface.ExecuteCallback(p.Command, p.Parameters);
            }
            catch (Exception ex)
            {
                execOkay =  false;
                error    += ": " + ex.Message;
            }

            if (!execOkay)
                SignalError(enErrorCode.CommandExecuteError, error);
        }

        /// <summary>
        /// Mirrors ProcessCommandPacket for data: a refused or failed receive is reported as
        /// DataReceiveError and sent back to the peer.
        /// </summary>
        private void ProcessDataPacket(DataPacket p)
        {
            string error = "Unable to receive data with ID "+p.DataID;
            bool receiveOkay;
            try
            {
                receiveOkay = commandInterface.ReceiveData(p.DataID, p.Payload);
            }
            catch (Exception ex)
            {
                error += ": " + ex.Message;
                receiveOkay =  false;
            }

            if (!receiveOkay)
                SignalError(enErrorCode.DataReceiveError, error);
        }

        

        //Transmit a packet
        private void OnSendPacket(object sender, Packet packet)
        {
            // WritePacket returns without throwing when not connected, so a dropped packet also
            // resets the retry counter.
            try
            {
                WritePacket(packet);
                sendRetryCount = 0;
            }
            catch (Exception ex)
            {
                string error = "Error sending a packet: " + ex.Message;
                // Worked case: the first failure sees count 0, the second 1, the third 2, so each
                // of those queues an error packet for the peer; from the fourth consecutive
                // failure on, errors are only reported locally, which stops failing sends from
                // refilling the queue with more error packets.
                SignalError(enErrorCode.DataSendError, error, sendRetryCount < 3);
                sendRetryCount++;
            }
        }

        private void WritePacket(Packet packet)
        {
            if (!IsConnected)
                return;

            interfaceOut.WritePacket(packet);
        }

        private void OnSendCommand(object sender, BaseCommunicator.CommandEventArgs e)
        {
            var p = CreateCommandPacket(e.Command, e.Parameter, e.ParameterConverter?.ParameterConverter);
            packetQueueSend.Add(p);
        }


        /// <summary>
        /// Returns Error without doing anything once disposed. Close waits for any running attempt;
        /// the event is then reset after its own wait so a concurrent Close blocks until this
        /// attempt ends.
        /// </summary>
        public async Task<enConnectionResult> Start(string serverName = ".")
        {
            if (disposed)
                return enConnectionResult.Error;

            Close();

            //Wait for pending connection attempt to finish
            waitConnectFinish.WaitOne();
            waitConnectFinish.Reset();
            stopConnecting = false;

            ctsIncoming = new CancellationTokenSource();
            ctsOutgoing = new CancellationTokenSource();

            //Set configuration
            config.IncomingEndpoint.ServerHostName = serverName;
            config.OutgoingEndpoint.ServerHostName = serverName;

            interfaceIn.Initialize(config.IncomingEndpoint);
            interfaceOut.Initialize(config.OutgoingEndpoint);

            //try to connect
            enConnectionResult connResult;
            try
            {
                // An exception from ConnectAsync is turned into an Error result plus a
                // ConnectionError, so callers only need to check the returned value.
                connResult = await ConnectAsync();
            }
            catch (Exception ex)
            {
                connResult =  enConnectionResult.Error;
                SignalError(enErrorCode.ConnectionError, "Error connecting to " + serverName + ": "+ex.Message);
            }


            if (connResult == enConnectionResult.Success)
                SignalState(enState.Connected);
            else
            {
                // On any non-success result both interfaces are closed, leaving no half-open
                // channel.
                interfaceIn.Close();
                interfaceOut.Close();
            }

            waitConnectFinish.Set();

            return connResult;
        }


        /// <summary>
        /// Returns null when the read throws, the connection is closed, the first packet is not a
        /// handshake, or its signature is rejected; only the thrown case raises an error.
        /// </summary>
        internal async Task<HandshakePacket> ReadHandshakePacket() 
        {
            //Get Handshake, this is always expected as first packet
            Packet packet;
            try
            {
                packet = await interfaceIn.ReadPacketAsync(ctsIncoming.Token);
            }
            catch (Exception ex)
            {
                SignalError(enErrorCode.PacketParseError, ex.Message);
                return null;
            }
            

            if (packet == null || packet.PacketType != Packet.enPacketType.Handshake)
                return null;
            var hsPacket = packet as HandshakePacket;

            //Check whether we like the received signature
            if (!CheckHandshakeSignature(hsPacket))
                return null;

            return hsPacket;
        }

        /// <summary>
        /// Writes directly on interfaceOut with the outgoing token instead of using the send queue,
        /// so the caller's await covers the actual write.
        /// </summary>
        protected async Task WriteHandshakePacket(bool acceptConnection)
        {
            //Send response
            var csPacket = GenerateHandshakePacket(acceptConnection);
            await interfaceOut.WritePacketAsync(csPacket, ctsOutgoing.Token);
        }



        //Check whether we like the received signature
        //we accept a higher minimal protocol revision, but we reject all connections 
        //that do not offer at least the revision at or above ours.
        private bool CheckHandshakeSignature(HandshakePacket packet)
        {
            if (packet == null)
                return false;

            if ((packet.ProtocolName    == commandInterface.ProtocolInfo.ProtocolName)
                &&
                (packet.ProtocolVersion >= MinimumProtocolVersion)
                &&
                packet.AcceptConnection)
                return true;

            return false;
        }

        

        /// <summary>
        /// Advertises this side's protocol name and version, the configured software name and the
        /// local machine name.
        /// </summary>
        private Packet GenerateHandshakePacket(bool acceptConnection = true)
        {
            var p                = (HandshakePacket)PacketFactory.CreateNew(Packet.enPacketType.Handshake);
            p.ProtocolName       = commandInterface.ProtocolInfo.ProtocolName;
            p.ProtocolVersion    = commandInterface.ProtocolInfo.ProtocolVersion;
            p.SoftwareName       = config.SoftwareName;
            p.HostName           = Environment.MachineName;
            p.AcceptConnection = acceptConnection;
            return p;
        }


        /// <summary>
        /// Resetting the event lets StopReadThread wait for this new loop. Because ReadPackets is
        /// async void, the started task finishes at its first await, so the loop's end is tracked
        /// only through readThreadRunning and waitReadThreadStop.
        /// </summary>
        protected void StartReadThread()
        {
            if (readThreadRunning)
                StopReadThread();

            waitReadThreadStop.Reset();
            Task.Factory.StartNew(ReadPackets, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Cancels the pending read, blocks until the loop signals that it has ended, then installs
        /// a fresh source so later reads are not cancelled immediately.
        /// </summary>
        private void StopReadThread()
        {
            //Cancel pending read operation
            ctsIncoming.Cancel();

            waitReadThreadStop.WaitOne();
            waitReadThreadStop.Reset();
            ctsIncoming = new CancellationTokenSource();
        }

        

        /// <summary>
        /// Cancellation is checked both before and after each read, so a packet that arrives after
        /// cancellation is dropped rather than queued.
        /// </summary>
        private async void ReadPackets()
        {
            readThreadRunning = true;
            while (true)
            {
                try
                {
                    if (ctsIncoming.Token.IsCancellationRequested)
                        break;

                    //Read Packet
                    var packet = await interfaceIn.ReadPacketAsync(ctsIncoming.Token);

                    if (ctsIncoming.Token.IsCancellationRequested)
                        break;

                    // The flag is cleared before Close so Close does not call StopReadThread,
                    // which would make this loop wait on its own stop event.
                    if (packet == null) //connection closed
                    {
                        readThreadRunning = false;
                        Close(true);
                        SignalError(enErrorCode.ConnectionError, "Client disconnected");
                        break;
                    }
                    
                    //Add to queue
                    packetQueueReceive.Add(packet);
                }
                catch (ObjectDisposedException ex)
                {
                    //Connection has been stopped, close thread
                    SignalError(enErrorCode.UnknownError, ex.Message);
                    break;
                }
                catch (Exception ex)
                {
                    SignalError(enErrorCode.PacketParseError, ex.Message);
                }
            }
            readThreadRunning = false;
            // Dispose disposes this event once StopReadThread returns, so it is not signaled after
            // disposal.
            if (!disposed)
                waitReadThreadStop.Set();
        }

        /// <summary>
        /// True only while both directions are connected; WritePacket relies on this to drop
        /// packets.
        /// </summary>
        public bool IsConnected => (interfaceIn.State == enState.Connected)
                                   &&
                                   (interfaceOut.State == enState.Connected);
        public string ConnectedHostname { get; protected set; }
        public string ConnectedSoftware { get; protected set; }


        /// <summary>
        /// stopConnecting is raised first so a running connect attempt can see it. The read loop is
        /// stopped before its token is cancelled again, and the interfaces are closed last. Close
        /// does not set disposed, so Start can reconnect afterwards.
        /// </summary>
        public void Close(bool waitForClose = true)
        {
            //Close incoming connection
            stopConnecting = true;
            if (waitForClose)
                waitConnectFinish.WaitOne();

            if (readThreadRunning)
                StopReadThread();

            //Cancel any pending operation
            ctsIncoming?.Cancel();
            ctsOutgoing?.Cancel();

            //Finally close with interfaces
            interfaceIn.Close();
            interfaceOut.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract Task<enConnectionResult> ConnectAsync();

        /// <summary>
        /// Errors are suppressed before anything is stopped, so shutdown failures stay silent. Both
        /// queues are finished, and cancel plus dispose of each token source ignores
        /// ObjectDisposedException. A second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                //Stop incoming threads and suppress errors
                stopConnecting  =  true;
                suppressErrors  =  true;
                if (readThreadRunning)
                    StopReadThread();

                packetQueueSend.Finish();
                packetQueueReceive.Finish();

                try
                {
                    ctsIncoming?.Cancel();
                    ctsIncoming?.Dispose();
                }
                catch (ObjectDisposedException)
                {}

                try
                {
                    ctsOutgoing?.Cancel();
                    ctsOutgoing?.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    
                }

                //Dispose external interfaces
                interfaceIn?.Dispose();
                interfaceOut?.Dispose();

                //Dispose internal resources
                waitReadThreadStop?.Dispose();
            }
            disposed = true;
        }
    }
}
