using System.Collections.Generic;
using System.Linq.Expressions;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// A single channel operation, pertaining to a pair of channels and the manner
    /// they will be merged.
    /// </summary>
    public class SinglePairwiseChannelOperation
    {
        /// <summary>
        /// Factor used to combine the two channel IDs into a unique ID
        /// </summary>
        public const int MaxNumberOfPairwiseChannelOperations = 10000;

        private ChannelIdentifier channel1, channel2;
        private Expression<System.Func<double, double, double>> operation;

        /// <summary>
        /// Helper function to generate unique ID for each channel given channel1ID and channel2ID
        /// </summary>
        /// <param name="channel1HwID"></param>
        /// <param name="channel2HwID"></param>
        /// <returns></returns>
        public static int GenerateIDFromChannelIDs(int channel1HwID, int channel2HwID)
        {
            // Example: channels 12 and 34 give 12 * 10000 + 34 = 120034. IDs stay distinct only
            // while the second ID is between 0 and 9999.
            return channel1HwID * MaxNumberOfPairwiseChannelOperations + channel2HwID;
        }

        /// <summary>
        /// The identifier of the first channel
        /// </summary>
        public ChannelIdentifier Channel1
        {
            get
            {
                return this.channel1;
            }

            set
            {
                // A value with the same ID as the current channel is ignored, so the existing
                // identifier object is kept. Once a channel is set, value must not be null.
                if (this.channel1 == null || this.channel1.ID != value.ID)
                    this.channel1 = value;
            }
        }

        /// <summary>
        /// The identifier of the second channel
        /// </summary>
        public ChannelIdentifier Channel2
        {
            get
            {
                return this.channel2;
            }

            set
            {
                if (this.channel2 == null || this.channel2.ID != value.ID)
                    this.channel2 = value;
            }
        }

        /// <summary>
        /// The identifier of the new channel
        /// </summary>
        [YAXDontSerialize]
        public int ID
        {
            // ID and Label need both channels to be set.
            get { return GenerateIDFromChannelIDs(this.Channel1.ID, this.Channel2.ID); }
        }

        /// <summary>
        /// The operation used to compute the new channel
        /// </summary>
        [YAXDontSerialize]
        public Expression<System.Func<double, double, double>> Operation
        {
            get { return this.operation; }
        }

        /// <summary>
        /// label of channel
        /// </summary>
        public string Label
        {
            get { return this.Channel1.Label + "~" + this.Channel2.Label; }
        }

        /// <summary>
        /// The operation in string form (used for xml serialization)
        /// </summary>
        public string OperationExpression
        {
            get
            {
                // Example: factors 2 and 0.5 with subtraction give "2 * ch1 - 0.5 * ch2". The
                // factors are written in the current culture's number format.
                return ToString(Operation);
            }

            set
            {
                // Text that is not of the form f1 * ch1 +/- f2 * ch2 throws ArgumentException.
                operation = ComputeOperation(value);
            }
        }

        #region I/O
        /// <summary>
        /// Helper function to shorten a text primitive value read in to
        /// a single letter while writing out to xml (hardcoded tokens)
        /// </summary>
        public enum TokenTypes
        {
            Add = 0,
            Subtract = 1,
            Multiply = 2,
            Number = 3,
            ChannelId1 = 4,
            ChannelId2 = 5
        };

        /// <summary>
        /// A list of tokens to be used while computing the operation expression to be used for operations.
        /// </summary>
        public static readonly Dictionary<TokenTypes, string> Token = new Dictionary<TokenTypes, string>()
        {
            { TokenTypes.Add, "+" },
            { TokenTypes.Subtract, "-" },
            { TokenTypes.Multiply, "*" },
            { TokenTypes.Number, @"?.-?\d+(?:\.\d+)?" },
            { TokenTypes.ChannelId1, "ch1" },
            { TokenTypes.ChannelId2, "ch2" }
        };
        #endregion

        /// <summary>
        /// An empty constructor (required by YAXLib)
        /// </summary>
        public SinglePairwiseChannelOperation() 
            :this(null, null, null)
        {
        }

        /// <summary>
        /// A constructor to create operations out of existing operations
        /// </summary>
        /// <param name="channel1"></param>
        /// <param name="channel2"></param>
        /// <param name="op"></param>
        public SinglePairwiseChannelOperation(ChannelIdentifier channel1, ChannelIdentifier channel2, Expression<System.Func<double, double, double>> op)
        {
            this.channel1 = channel1;
            this.channel2 = channel2;
            this.operation = op;
        }

        /// <summary>
        /// Generate Operation as Expression
        /// </summary>
        /// <param name="f1">first coefficient</param>
        /// <param name="f2">second coefficient</param>
        /// <param name="operation">either "+' or "-"</param>
        /// <returns></returns>
        public static Expression<System.Func<double, double, double>> GetOperationAsExpression(double f1, double f2, string operation)
        {
            // The parameters are named with the ch1 and ch2 tokens so ToString writes back text
            // that ComputeOperation recognises.
            ParameterExpression param1 = Expression.Parameter(typeof(double), Token[TokenTypes.ChannelId1]);
            ParameterExpression param2 = Expression.Parameter(typeof(double), Token[TokenTypes.ChannelId2]);
            ParameterExpression param3 = Expression.Parameter(typeof(double), "res");

            // Any operation other than "-" yields addition.
            if (operation.Equals("-"))
            {
                // ToString depends on this exact shape: a block whose first expression assigns to
                // res the sum or difference of Constant * Parameter products.
                var block_subtract = Expression.Block( new[] { param3 },
                                 Expression.Assign( param3,
                                     Expression.Subtract(
                                         Expression.Multiply(Expression.Constant(f1), param1),
                                         Expression.Multiply(Expression.Constant(f2), param2)
                                     )
                                 )
                               );

                var lambda_subtract = Expression.Lambda<System.Func<double, double, double>>(
                    block_subtract, new[] { param1, param2 });

                return lambda_subtract;
            }
            else
            {
                var block_add = Expression.Block( new[] { param3 },
                                 Expression.Assign( param3,
                                     Expression.Add(
                                         Expression.Multiply(Expression.Constant(f1), param1),
                                         Expression.Multiply(Expression.Constant(f2), param2)
                                     )
                                 )
                               );

                var lambda_add = Expression.Lambda<System.Func<double, double, double>>(block_add, new[] { param1, param2 });

                return lambda_add;
            }
        }

        private static string ToString(Expression<System.Func<double, double, double>> ch)
        {
            // These casts accept only the shape built by GetOperationAsExpression; any other
            // expression throws InvalidCastException.
            var op = (BinaryExpression)((BinaryExpression)((BlockExpression)ch.Body).Expressions[0]).Right;
            var op1 = (BinaryExpression)op.Left;
            var op2 = (BinaryExpression)op.Right;
            if (op.NodeType == ExpressionType.Add)
                return ToString(op1) + " + " + ToString(op2);
            else
                return ToString(op1) + " - " + ToString(op2);
        }

        private static string ToString(BinaryExpression ch)
        {
            var val = (ConstantExpression)ch.Left;
            var parameter = (ParameterExpression)ch.Right;

            return val.Value + " * " + parameter.Name;
        }

        private static Expression<System.Func<double, double, double>> ComputeOperation(string ch)
        {
            string op = null;
            double? f1 = null, f2 = null;
            // '+' is checked before '-', so "2 * ch1 + -0.5 * ch2" splits on '+' and gives f2 =
            // -0.5.
            if (ch.Contains(Token[TokenTypes.Add]))
            {
                op = Token[TokenTypes.Add];
                var seq = ch.Split(Token[TokenTypes.Add].ToCharArray());
                f1 = ExtractFactor(seq[0], Token[TokenTypes.ChannelId1]);
                f2 = ExtractFactor(seq[1], Token[TokenTypes.ChannelId2]);
            }
            else if (ch.Contains(Token[TokenTypes.Subtract]))
            {
                op = Token[TokenTypes.Subtract];
                // A leading minus belongs to the first factor, e.g. "-2 * ch1 - 3 * ch2" gives f1
                // = -2 and f2 = 3.
                var start = ch.TrimStart().StartsWith(Token[TokenTypes.Subtract]) ? ch.IndexOf(Token[TokenTypes.Subtract]) + 1 : 0;
                var idx = ch.IndexOf(Token[TokenTypes.Subtract], start);
                // With no operator '-', the second part is empty, its factor comes back null, and
                // the parse throws.
                var seq = idx < 0 ? new[] { ch, string.Empty } : new[] { ch.Substring(0, idx), ch.Substring(idx + 1) };
                f1 = ExtractFactor(seq[0], Token[TokenTypes.ChannelId1]);
                f2 = ExtractFactor(seq[1], Token[TokenTypes.ChannelId2]);
            }

            if (op != null && f1 != null && f2 != null)
                return GetOperationAsExpression(f1.Value, f2.Value, op);

            throw new System.ArgumentException("Not a well formed operation expression (expected: f1 * ch1 +/- f2 * ch2)!!!");
        }

        private static double? ExtractFactor(string ch, string channelid)
        {
            // The factor may stand on either side of '*', so "ch1 * 2" is read like "2 * ch1". It
            // returns null when there is no '*' or the channel token is on neither side.
            if( ch.Contains(Token[TokenTypes.Multiply]) )
            {
                var seq = ch.Split(Token[TokenTypes.Multiply].ToCharArray());
                if (seq[1].Contains(channelid))
                    return CaldaNor.StringTools.ParseDoubleStringForAnyCulture(seq[0]);
                else if (seq[0].Contains(channelid))
                    return CaldaNor.StringTools.ParseDoubleStringForAnyCulture(seq[1]);
            }
            return null;
        }
    }
}
