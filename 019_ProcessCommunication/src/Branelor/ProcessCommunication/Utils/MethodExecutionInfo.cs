/*
 * MethodExecutionInfo pairs an invokable method with its parameter converter and checks whether
 * arguments or received bytes fit that converter before encoding or decoding. DataExchangeInfo
 * adds the data ID sent in data packets. Contract holds the four lookup tables that CheckContract
 * fills: name-keyed Commands and DataSender for outgoing operations, and name-keyed Callbacks and
 * ID-keyed DataReceiver for incoming ones.
 */
namespace Branelor.ProcessCommunication.Utils
{
    internal class MethodExecutionInfo
    {
        public MethodExecutionInfo(IInvokableMethod method, ParameterListConverter parameterConverter)
        {
            Method = method;
            ParameterConverter = parameterConverter;
        }

        public IInvokableMethod Method { get; }
        public ParameterListConverter ParameterConverter { get; }

        public bool ValidParameterForEncoding(object[] parameters)
        {            
            // A null argument array counts as zero arguments.
            var paramCount = parameters != null ? parameters.Length : 0;
            // CheckContract always supplies a non-null converter, so a zero-argument call passes
            // through the second test with a count of 0. For example, a converter of 2 with 2
            // arguments yields true, and with 3 arguments yields false.
            return (paramCount == 0 && ParameterConverter == null) || (ParameterConverter != null && ParameterConverter.Count() == paramCount);
        }

        public bool ValidParameterForDecoding(byte[] parameter)
        {
            var paramCount = parameter != null ? parameter.Length : 0;
            // This rejects an empty byte array when values are expected, and any bytes when none
            // are expected. For example, a converter of 1 with null bytes returns false here.
            if ((ParameterConverter != null && ParameterConverter.Count() != 0 && paramCount == 0) || 
                (ParameterConverter == null || ParameterConverter.Count() == 0) && paramCount > 0)
            {
                return false;
            }

            if (ParameterConverter == null && paramCount == 0)
            {
                return true;
            }

            int offset = 0;
            object[] results;
            // The trial decode discards its results; it only reports whether the bytes decode with
            // this converter.
            return ParameterConverter?.TryDecode(parameter, ref offset, out results) ?? false;
        }
    }

    internal class DataExchangeInfo : MethodExecutionInfo
    {

        public int ID { get; }

        public DataExchangeInfo(int id, IInvokableMethod method, ParameterListConverter parameterConverter) : base(method, parameterConverter)
        {
            ID = id;
        }
    }


    internal class Contract
    {
        public Contract()
        {
            Commands = new System.Collections.Generic.Dictionary<string, MethodExecutionInfo>();
            Callbacks = new System.Collections.Generic.Dictionary<string, MethodExecutionInfo>();
            DataSender = new System.Collections.Generic.Dictionary<string, DataExchangeInfo>();
            // DataReceiver is keyed by the numeric ID because incoming data packets identify their
            // target only by DataID.
            DataReceiver = new System.Collections.Generic.Dictionary<int, DataExchangeInfo>();
        }

        public InfoProtocol ProtocolInfo { get; set; }
        public System.Collections.Generic.Dictionary<string, MethodExecutionInfo> Commands { get; }
        public System.Collections.Generic.Dictionary<string, MethodExecutionInfo> Callbacks { get; }
        public System.Collections.Generic.Dictionary<string, DataExchangeInfo> DataSender { get; }
        public System.Collections.Generic.Dictionary<int, DataExchangeInfo> DataReceiver { get; }
    }
}
