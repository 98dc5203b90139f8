/*
 * Turns calls on a derived communicator class into outgoing command or data events. It also turns
 * incoming named callbacks or numbered data into calls on that class. Both directions follow a
 * contract that the constructor builds from the runtime type. Outgoing calls go through
 * SendOnExecute, which checks them against the contract's Commands or DataSender entries and
 * raises EvtSendCommand or EvtSendData for whatever subscribes. Incoming traffic enters through
 * ExecuteCallback and ReceiveData, which validate and decode the bytes and then invoke the
 * matching method on this instance.
 */
using System;
using System.Runtime.CompilerServices;
using Branelor.ProcessCommunication.TCP;
using Branelor.ProcessCommunication.Pipes;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.ProcessCommunication
{
    public abstract class BaseCommunicator
    {
        public class CommandEventArgs : EventArgs
        {
            public CommandEventArgs(string command)
            {
                this.Command = command;
            }

            /// <summary>
            /// Carries the contract entry that encodes the parameters; the public constructor
            /// leaves it null.
            /// </summary>
            internal CommandEventArgs(string command, object[] parameter, MethodExecutionInfo parameterConverter)
            {
                this.Command = command;
                this.ParameterConverter = parameterConverter;
                this.Parameter = parameter;
            }

            public string Command { get; }
            public object[] Parameter { get; }

            internal MethodExecutionInfo ParameterConverter { get; }
        }

        internal class DataEventArgs : EventArgs
        {
            public DataEventArgs(int dataID, object payload, MethodExecutionInfo converter)
            {
                this.DataID = dataID;
                this.Payload = payload;
                this.Converter = converter;
            }

            public int DataID { get; }

            public object Payload { get; }

            public MethodExecutionInfo Converter { get; }
        }




        /// <summary>
        /// Set once by the constructor through CheckContract; every validation and dispatch below
        /// reads its dictionaries.
        /// </summary>
        Contract contract;
        public InfoProtocol ProtocolInfo { get; set; }


        /// <summary>
        /// With no subscriber, the null-conditional invoke makes a send do nothing at all.
        /// </summary>
        internal event EventHandler<CommandEventArgs> EvtSendCommand;
        public event EventHandler<CommandEventArgs> EvtReceivedCommand;
        internal event EventHandler<DataEventArgs> EvtSendData;

        public event EventHandler<ErrorEventArgs> EvtError;


        protected BaseCommunicator(bool isServer)
        {
            // The contract is derived from the concrete subclass type, so a subclass that does not
            // satisfy it cannot be constructed.
            var r = CommunicationContractHelper.CheckContract(this.GetType(), isServer, out contract);
            if (!r.IsOK())
            {
                throw new ProcessCommunicationException(r.Message);
            }
            else
            {
                ProtocolInfo = contract.ProtocolInfo;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name, so a subclass method that calls
        /// SendOnExecute() sends a command named after itself; that command's encoder must accept a
        /// null parameter array.
        /// </summary>
        protected void SendOnExecute([CallerMemberName] string commandName = "")
        {
            if (this.IsValidCommand(commandName, null) == true)
            {
                this.EvtSendCommand?.Invoke(this, new CommandEventArgs(commandName));
            }
            else
            {
                throw new ProcessCommunicationException("Invalid Command: " + commandName);
            }
        }

        /// <summary>
        /// A command entry takes precedence over a data sender with the same name. Only the first
        /// element of parameter is used as the data payload, and the data event carries the
        /// sender's numeric ID rather than its name.
        /// </summary>
        protected void SendOnExecute(object[] parameter, [CallerMemberName] string commandName = "")
        {
            if (IsValidCommand(commandName, parameter))
            {
                this.EvtSendCommand?.Invoke(this, new CommandEventArgs(commandName, parameter, contract.Commands[commandName]));
            }
            else if (this.IsValidDataSender(commandName, parameter[0]) == true)
            {
                this.EvtSendData?.Invoke(this, new DataEventArgs(contract.DataSender[commandName].ID, parameter[0], contract.DataSender[commandName]));
            }
            else
            {
                throw new ProcessCommunicationException("Invalid command or data: " + commandName);
            }
        }

        private bool IsValidCommand(string command, object[] parameter)
        {
            return this.contract.Commands.ContainsKey(command) == true
                && this.contract.Commands[command].ValidParameterForEncoding(parameter) == true;
        }

        private bool IsValidCallback(string command, byte[] parameter)
        {
            return this.contract.Callbacks.ContainsKey(command) == true
                && this.contract.Callbacks[command].ValidParameterForDecoding(parameter) == true;
        }

        private bool IsValidDataSender(string sender, object payload)
        {
            return this.contract.DataSender.ContainsKey(sender) == true
                && this.contract.DataSender[sender].ValidParameterForEncoding(new object[] { payload }) == true;
        }

        private bool IsValidDataReceiver(int id, byte[] payload)
        {
            return this.contract.DataReceiver.ContainsKey(id) == true
                && this.contract.DataReceiver[id].ValidParameterForDecoding(payload) == true;
        }

        /// <summary>
        /// Returns false without invoking anything when the name is unknown or the bytes fail the
        /// decoder check.
        /// </summary>
        internal bool ExecuteCallback(string command, byte[] parameter)
        {
            if (this.IsValidCallback(command, parameter) == true)
            {
                // A null or empty buffer calls the target with no arguments; otherwise decoding
                // starts at offset 0 and the decoded array becomes the argument list.
                if (parameter == null || parameter.Length == 0)
                {
                    this.contract.Callbacks[command].Method.Invoke(this, null);
                }
                else
                {
                    int i = 0;
                    var res = contract.Callbacks[command].ParameterConverter.Decode(parameter, ref i);
                    this.contract.Callbacks[command].Method.Invoke(this, res);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as ExecuteCallback, but keyed by the numeric data ID and always decoding,
        /// even an empty payload.
        /// </summary>
        internal bool ReceiveData(int id, byte[] payload)
        {
            if (this.IsValidDataReceiver(id, payload) == true)
            {
                int i = 0;
                var res = contract.DataReceiver[id].ParameterConverter.Decode(payload, ref i);
                this.contract.DataReceiver[id].Method.Invoke(this, res);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets subclasses write Args(a, b) to build the array passed to SendOnExecute.
        /// </summary>
        protected object[] Args(params object[] parameter)
        {
            return parameter;
        }

        /// <summary>
        /// Named after the calling member, with no parameter converter attached.
        /// </summary>
        protected void SignalReceivedCommand(object[] parameter, [CallerMemberName] string command = "")
        {
            EvtReceivedCommand?.Invoke(this, new CommandEventArgs(command, parameter, null));
        }

        internal void SignalError(ErrorEventArgs e)
        {
            EvtError?.Invoke(this, e);
        }
    }
}
