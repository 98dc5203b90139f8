/*
 * Builds a Contract from the one attributed interface a handler type implements, checking each of
 * its methods. Methods marked for command exchange become entries in Commands or Callbacks, and
 * those marked for data exchange become entries in DataSender or DataReceiver. The operation's
 * direction, compared with isServer, decides the side: an operation flowing toward this process is
 * registered as something to invoke on receipt, the other way as something to send. The first
 * failing method stops the scan and yields a fail tuple with a null contract. Methods with neither
 * attribute are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CaldaNor;


namespace Branelor.ProcessCommunication.Utils
{
    internal static class CommunicationContractHelper
    {
        /// <summary>
        /// Only the interfaces implemented by the given type are searched; the type itself does not
        /// count.
        /// </summary>
        public static ResultTuple CheckContract(Type protocolInterface, bool isServer, out Contract contract)
        {
            // The contract is filled as methods are checked and replaced by null on any failure,
            // so a caller never sees a partial contract.
            contract = new Contract();
            Type handlerTypeDefinition;
            var resTuple = HasSingleContractInterface(protocolInterface, out handlerTypeDefinition);
            if (!resTuple.IsOK())
            {
                contract = null;
                return resTuple;
            }

            contract.ProtocolInfo = ExtractProtocolInfo(handlerTypeDefinition);
            // On an interface, GetMethods returns only the methods it declares, not those of its
            // base interfaces. Property accessors appear here but carry neither attribute, so they
            // pass untouched.
            foreach (MethodInfo method in handlerTypeDefinition.GetMethods())
            {
                resTuple = IsValidMethod(method, isServer, contract);
                if (!resTuple.IsOK())
                {
                    contract = null;
                    return resTuple;
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        private static ResultTuple IsValidMethod(MethodInfo method, bool isServer, Contract contract)
        {
            var commandAttribute = method.GetCustomAttributes(typeof(BranelorCommandExchangeAttribute), true);
            var dataAttribute = method.GetCustomAttributes(typeof(BranelorDataExchangeAttribute), true);
            // A method tagged as both a command and a data exchange is rejected before either
            // table is touched.
            if (commandAttribute.Length > 0 && dataAttribute.Length > 0)
            {
                return ResultTuple.CreateFailTuple("A method in the communication contract can't be a communication operation and a data exchange operation at the same time (" + method.Name + ")");
            }

            if (commandAttribute.Length > 0)
            {
                return ProcessCommandMethod(method, (BranelorCommandExchangeAttribute)commandAttribute[0], isServer, contract);
            }
            if (dataAttribute.Length > 0)
            {
                return ProcessDataExchange(method, (BranelorDataExchangeAttribute)dataAttribute[0], isServer, contract);
            }
            return ResultTuple.CreateOkTuple();
        }

        private static ResultTuple ProcessDataExchange(MethodInfo method, BranelorDataExchangeAttribute attribute, bool isServer, Contract contract)
        {
            var direction = attribute.Direction;
            var id = attribute.ID;

            // The receive side is chosen when the operation flows toward this process:
            // ClientToServer with isServer true, or ServerToClient with isServer false. Every
            // other combination goes to the send branch.
            if ((direction == enOperationDirection.ClientToServer && isServer) || (direction == enOperationDirection.ServerToClient && !isServer))
            {
                var resTuple = IsValidDataReceiveMethod(id, method, contract);
                if (!resTuple.IsOK())
                {
                    return resTuple;
                }

                var methodToCall = InvokeableMethodCreator.Create(method);
                var methodInfo = new DataExchangeInfo(id, methodToCall, CreateParameterConverter(method));
                // Receivers are keyed by ID so an incoming DataID selects the handler. The
                // uniqueness check above keeps Add from throwing.
                contract.DataReceiver.Add(id, methodInfo);
            }
            else
            {
                var resTuple = IsValidDataSendMethod(id, method, contract);
                if (!resTuple.IsOK())
                {
                    return resTuple;
                }

                var methodToCall = InvokeableMethodCreator.Create(method);
                var methodInfo = new DataExchangeInfo(id, methodToCall, CreateParameterConverter(method));
                // Senders are keyed by method name, with the ID stored inside for outgoing
                // packets.
                contract.DataSender.Add(method.Name, methodInfo);
            }
            return ResultTuple.CreateOkTuple();
        }

        private static ResultTuple IsValidDataSendMethod(int id, MethodInfo method, Contract contract)
        {
            // On the send side both the ID and the method name must be unused, because the table
            // is keyed by name but each ID must still map to one method.
            if (contract.DataSender.Values.Any(x => x.ID == id) || contract.DataSender.ContainsKey(method.Name))
            {
                return ResultTuple.CreateFailTuple("Data exchange methods must have a unique ID (" + method.Name + ")");
            }
            return CheckDataMethodParameter(method);
        }

        private static ResultTuple IsValidDataReceiveMethod(int id, MethodInfo method, Contract contract)
        {
            // On the receive side only the ID is checked, since that is the key.
            if (contract.DataReceiver.Values.Any(x => x.ID == id))
            {
                return ResultTuple.CreateFailTuple("Data exchange methods must have a unique ID (" + method.Name + ")");
            }
            return CheckDataMethodParameter(method);
        }

        /// <summary>
        /// A data method needs exactly one plain parameter and a void return. For example, void
        /// Put(byte[] b) passes, while void Put(int a, int b) fails on the count.
        /// </summary>
        private static ResultTuple CheckDataMethodParameter(MethodInfo method)
        {
            var param = method.GetParameters();
            if (param.Length != 1)
            {
                return ResultTuple.CreateFailTuple("Only 1 parameter is allowed for a data exchange method in the communication contract (" + method.Name + ")");
            }

            var item = param[0];
            // IsOut is tested first because out parameters are also by-reference types, so they
            // get the out-specific message.
            if (item.IsOut)
            {
                return ResultTuple.CreateFailTuple("out parameters are not allowed in the communication contract (" + method.Name + ")");
            }

            if (item.ParameterType.IsByRef)
            {
                return ResultTuple.CreateFailTuple("ref parameters are not allowed in the communication contract (" + method.Name + ")");
            }

            if (method.ReturnType != typeof(void))
            {
                return ResultTuple.CreateFailTuple("Method must have return type void (" + method.Name + ")");
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Applies the same side rule as data exchange. Commands and callbacks are keyed by method
        /// name, so overloads sharing a name are rejected.
        /// </summary>
        private static ResultTuple ProcessCommandMethod(MethodInfo method, BranelorCommandExchangeAttribute attribute, bool isServer, Contract contract)
        {
            var direction = attribute.Direction;
            if ((direction == enOperationDirection.ClientToServer && isServer) || (direction == enOperationDirection.ServerToClient && !isServer))
            {                
                    var resTuple = IsValidCallback(method.Name, method, contract);
                    if (!resTuple.IsOK())
                    {
                        return resTuple;
                    }

                    var methodToCall = InvokeableMethodCreator.Create(method);
                    var methodInfo = new MethodExecutionInfo(methodToCall, CreateParameterConverter(method));
                    contract.Callbacks.Add(method.Name, methodInfo);
            }
            else
            {
                    var resTuple = IsValidCommand(method.Name, method, contract);
                    if (!resTuple.IsOK())
                    {
                        return resTuple;
                    }

                    var methodToCall = InvokeableMethodCreator.Create(method);
                   var methodInfo = new MethodExecutionInfo(methodToCall, CreateParameterConverter(method));
                    contract.Commands.Add(method.Name, methodInfo);
            }
            return ResultTuple.CreateOkTuple();
        }

        private static ResultTuple IsValidCallback(string methodName, MethodInfo method, Contract contract)
        {
            if (contract.Callbacks.ContainsKey(methodName))
            {
                return ResultTuple.CreateFailTuple("Method overload is not allowed in the communication contract (" + method.Name + ")");
            }
            return CheckCommandMethodParameter(method);
        }

        private static ResultTuple IsValidCommand(string methodName, MethodInfo method, Contract contract)
        {
            if (contract.Commands.ContainsKey(methodName))
            {
                return ResultTuple.CreateFailTuple("Method overload is not allowed in the communication contract (" + method.Name + ")");
            }
            return CheckCommandMethodParameter(method);
        }

        /// <summary>
        /// Any number of parameters is allowed, including zero, as long as none is out or ref and
        /// the return type is void.
        /// </summary>
        private static ResultTuple CheckCommandMethodParameter(MethodInfo method)
        {
            var param = method.GetParameters();
            foreach (var item in param)
            {
                if (item.IsOut)
                {
                    return ResultTuple.CreateFailTuple("out parameters are not allowed in the communication contract (" + method.Name + ")");
                }

                if (item.ParameterType.IsByRef)
                {
                    return ResultTuple.CreateFailTuple("ref parameters are not allowed in the communication contract (" + method.Name + ")");
                }

                
            }

            if (method.ReturnType != typeof(void))
            {
                return ResultTuple.CreateFailTuple("Method must have return type void (" + method.Name + ")");
            }
          
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Builds one converter per parameter in declaration order. A method with no parameters
        /// gets a converter over an empty list, not null, which matters for the count checks in
        /// MethodExecutionInfo.
        /// </summary>
        private static ParameterListConverter CreateParameterConverter(MethodInfo method)
        {
            var list = new List<ITypeConverter>();
            var parameters = method.GetParameters();
            foreach (var item in parameters)
            {
                list.Add(TypeConverterFactory.GetConverterForType(item.ParameterType));
            }

            return new ParameterListConverter(list);
        }

        private static ResultTuple HasSingleContractInterface(Type type, out Type contractInterface)
        {
            Type commandAttributeType = typeof(BranelorCommunicationContractAttribute);
            // Distinct collapses repeated entries, and then the count must be exactly one: no
            // attributed interface and two attributed interfaces both fail.
            var result = type.GetInterfaces()
                .Where(interfaceType => interfaceType.GetCustomAttributes(commandAttributeType, true).Length > 0)
                .Distinct().ToList();
            if (result.Count != 1)
            {
                contractInterface = null;
                return ResultTuple.CreateFailTuple("The command handler has to be derived from exaclty one interface with the BranelorCommunicationContract attribute");
            }
            contractInterface = result[0];

            return ResultTuple.CreateOkTuple();
        }

        private static InfoProtocol ExtractProtocolInfo(Type contractInterface)
        {
            // Indexing [0] relies on HasSingleContractInterface having already confirmed that the
            // attribute is present, so this must run after that check.
            BranelorCommunicationContractAttribute attribute = (BranelorCommunicationContractAttribute)contractInterface.GetCustomAttributes(typeof(BranelorCommunicationContractAttribute), true)[0];
            return new InfoProtocol(attribute.ProtocolName, attribute.ProtocolVersion);
        }
    }
}
