/*
 * Converts between integer quantities kept in fixed base units (micrometres, hertz, microseconds,
 * a chosen power of ten of volts, ohms, picomoles) and display strings of the form "<integer>
 * <unit>". It also holds shared scale constants and a helper that splits a decimal into a mantissa
 * and a power of ten. Each quantity has a Try method that returns a ResultTuple and fills an out
 * value, plus a wrapper of the same name that calls it and turns a failed result into an
 * ArgumentException carrying the result's message. Parsing splits on single spaces and needs
 * exactly a number and a unit. Formatting either picks a unit from the value's size or exact
 * divisibility, or scales down to a requested unit. No state is kept between calls.
 */
using Gain = System.Int32; //Open Branelor.Usb sub devices contain multiple gain stages. The corresponding value for a gain stage cannot exceedy System.Int32.

namespace CaldaNor
{
    using System;

    public static class Convert
    {
        /// <summary>
        /// Exponent -12 (pico) is the deepest power of ten that DecimalFractionToLongExp will scale
        /// to. It is also the pico case in both voltage conversions, and voltage formatting rejects
        /// any exponent below it.
        /// </summary>
        private const int ConversionTruncationExponentLimit = -12;
        

        /// <summary>
        /// Multiplies the absolute value by 10 until no fraction is left, or until the exponent
        /// reaches truncExp or -12, and returns the signed integer mantissa with that exponent
        /// (value ≈ mantissa × 10^exp). Example: -1.25m gives 12.5 at exp -1, then 125 at exp -2,
        /// so the result is (-125, -2). With truncExp -1 the loop stops at 12.5, and
        /// Decimal.ToInt64 truncates toward zero, giving (12, -1). A truncExp of 0 or more does no
        /// scaling and returns the truncated integer part. The default int.MinValue leaves only the
        /// -12 limit in force.
        /// </summary>
        public static Tuple<long, int> DecimalFractionToLongExp(decimal val, int truncExp = -2147483648)
        {
            // The loop works on the magnitude so that Math.Truncate and the fraction test behave
            // the same for negative inputs; the sign is restored only on the returned mantissa.
            decimal v = Math.Abs(val);

            decimal v1 = v;
            int exp = 0;

            while ((v1 - Math.Truncate(v1)) > 0m)
            {
                if (exp > truncExp)
                {
                    v1 *= 10;
                    exp--;
                    // Stops after the tenfold scaling that reaches -12, even if a fraction
                    // remains; that remainder is then dropped by the truncating ToInt64 below.
                    if (exp == ConversionTruncationExponentLimit)
                        break;
                }
                else
                {
                    break;
                }
            }

            long r = Decimal.ToInt64(v1);

            return (val < 0m) ? new Tuple<long, int>(-r,exp) : new Tuple<long, int>(r, exp);
        }

        /// <summary>
        /// Time factors used by TryConvertTime to turn min and h into microseconds, e.g. 1 h = 60 ×
        /// 60 × 1,000,000 µs.
        /// </summary>
        public const long h2min = 60;
        public const long min2s = 60;

        /// <summary>
        /// Each scale factor comes in long, double and decimal forms, so that callers can multiply
        /// without casting in integer, floating or exact decimal arithmetic.
        /// </summary>
        public const long s2ns = 1000000000;
        public const double s2nsDbl = 1E9;
        public const decimal s2nsDec = 1E9m;
        public const long s2µs = 1000000;
        public const double s2µsDbl = 1E6;
        public const decimal s2µsDec = 1E6m;
        public const long s2ms = 1000;
        public const double s2msDbl = 1E3;
        public const decimal s2msDec = 1E3m;

        public const long ms2ns = 1000000;
        public const double ms2nsDbl = 1E6;
        public const decimal ms2nsDec = 1000000.0m;
        public const long ms2µs = 1000;
        public const double ms2µsDbl = 1E3;
        public const decimal ms2µsDec = 1000.0m;

        public const long µs2ns = 1000;
        public const double µs2nsDbl = 1E3;
        public const decimal µs2nsDec = 1000m;
        public const double µs2s = 1E-6;
        public const decimal µs2sDec = 0.000001m;
        public const double µs2ms = 1E-3;
        public const decimal µs2msDec = 0.001m;
        public const long µs2DotNetTick = 10;

        /// <summary>
        /// Evaluates to 10,000,000.
        /// </summary>
        public const long DotNetTick = 1000000000/100;

        public const double nV2V = 1E-9;
        public const double nV2mV = 1E-6;
        public const double nV2µV = 1E-3;
        public const long V2nV = 1000000000;
        public const long mV2nV = 1000000;
        public const long µV2nV = 1000;

        /// <summary>
        /// Picovolt factors; V2PicoV through NanoV2PicoV below repeat V2pV through nV2pV under
        /// longer names, and the Dec variants give the same factors as decimal.
        /// </summary>
        public const double pV2V = 1E-12;
        public const double pV2mV = 1E-9;
        public const double pV2µV = 1E-6;
        public const double pV2nV = 1E-3;
        public const long V2pV = 1000000000000;
        public const long mV2pV = 1000000000;
        public const long µV2pV = 1000000;
        public const long nV2pV = 1000;

        public const long V2PicoV = 1000000000000; // 10^12
        public const long MilliV2PicoV = 1000000000; // 10^9
        public const long MicroV2PicoV = 1000000; // 10^6
        public const long NanoV2PicoV = 1000; // 10^3

        public const decimal V2PicoVDec = 1000000000000m;
        public const decimal MilliV2PicoVDec = 1000000000m;
        public const decimal MicroV2PicoVDec = 1000000m;
        public const decimal NanoV2PicoVDec = 1000m;

        /// <summary>
        /// Typed through the Gain alias (Int32), so it can multiply Int32 values without widening.
        /// The string converters use it as a plain factor of 1000 for mm, kHz and kOhm, and as a
        /// divisor for distances.
        /// </summary>
        public const Gain Gain2mGainI = 1000;

        public const double mGain2Gain = 0.001/*, m = 10 ^ (-3)*/;
        public const decimal mGain2GainDec = 0.001m;

        public const long Gain2mGain = 1000/*, k = 10 ^ (+3)*/;

        public const long kOhm2Ohm = 1000;
        public const double ohm2kOhm = 0.001;


        /// <summary>
        /// Period of one sample in microseconds. The Int32 rate is promoted to double, so 48000
        /// gives about 20.833 and a rate of 0 yields positive infinity rather than an exception.
        /// </summary>
        public static double GetSamplingPeriodInMicroSeconds(Int32 sampleRate)
        {
            return s2µsDbl / sampleRate;
        }
        public static double GetSamplingPeriodInMicroSeconds(decimal sampleRate)
        {
            return s2µsDbl / ((double)sampleRate);
        }
        /// <summary>
        /// Number of whole samples that fit into a span of microSecond µs at sampleRate, rounded
        /// down. Example: 500 µs at 48000 Hz gives 0.000001 × 500 × 48000 = 24. The arithmetic is
        /// done in decimal so that the 1e-6 factor stays exact.
        /// </summary>
        public static long GetSamplesPerMicroSecond(decimal microSecond, int sampleRate)
        {
            return (long)Math.Floor(µs2sDec * microSecond * sampleRate);
        }

        /// <summary>
        /// Distance string to micrometer conversion.
        /// </summary>
        /// <param name="value">The string representing the distance.</param>
        /// <returns>The distance in micrometers.</returns>
        public static Int32 Distance(string value)
        {
            // This and the other wrappers below follow the same pattern: they return the out value
            // only when the Try method succeeds, and otherwise throw with the failure message.
            Int32 distance;
            ResultTuple result = TryConvertDistance(value, out distance);
            if (result.IsOK())
                return distance;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Parses "&lt;integer&gt; &lt;unit&gt;" with unit µm, mm, cm or m into micrometres.
        /// Example: "5 mm" gives 5 × 1000 = 5000. The split is on a single space, so extra spaces
        /// or a missing space make more or fewer than two parts and give the "incorrect parameter"
        /// failure.
        /// </summary>
        public static ResultTuple TryConvertDistance(string value, out Int32 distance)
        {
            string[] strSplit = value.Split(' ');

            // When int.TryParse fails, it sets distance to 0 before the failure branch runs. On an
            // unknown unit, distance still holds the parsed, unscaled number.
            if (strSplit.Length == 2 && int.TryParse(strSplit[0], out distance))
            {
                if (strSplit[1] == "µm")
                {
                    // no changes in value, basis unit is µm
                }
                else if (strSplit[1] == "mm")
                {
                    distance *= Gain2mGainI;
                }
                else if (strSplit[1] == "cm")
                {
                    distance *= 10000;
                }
                else if (strSplit[1] == "m")
                {
                    // Values above about 2147 m exceed Int32 after this multiplication, since the
                    // product is not range-checked here.
                    distance *= 1000000;
                }
                else
                {
                    return ResultTuple.CreateFailTuple("Convert.Distance: incorrect unit");
                }
            }
            else
            {
                distance = 0;
                return ResultTuple.CreateFailTuple("Convert.Distance: incorrect parameter");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Distance micrometer to string conversion.
        /// </summary>
        /// <param name="v">The micrometer value to convert.</param>
        /// <returns>The distance string.</returns>
        public static string Distance(Int32 v)
        {
            string distance;
            ResultTuple result = TryConvertDistance(v, out distance);
            if (result.IsOK())
                return distance;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Uses the largest of m, cm, mm that divides the micrometre value exactly, trying them in
        /// that order. Example: 2,500,000 is not a multiple of 1,000,000 but is a multiple of
        /// 10,000, so it gives "250 cm". Because C# remainders keep the dividend's sign, -3,000,000
        /// gives "-3 m". This method always reports success.
        /// </summary>
        public static ResultTuple TryConvertDistance(Int32 v, out string distance)
        {
            Int32 vTmp = v;
            // Zero is handled apart so that it prints as "0 µm" instead of matching the first
            // branch, which would give "0 m".
            if (vTmp != 0)
            {
                if (vTmp % 1000000 == 0)
                {
                    vTmp /= 1000000;
                    distance = vTmp + " m";
                }
                else if (vTmp % 10000 == 0)
                {
                    vTmp /= 10000;
                    distance = vTmp + " cm";
                }
                else if (vTmp % Gain2mGainI == 0)
                {
                    vTmp /= 1000;
                    distance = vTmp + " mm";
                }
                else
                {
                    distance = vTmp + " µm";
                }
            }
            else
            {
                distance = vTmp + " µm";
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Frequency string to Hz conversion.
        /// </summary>
        /// <param name="f">The string representing the frequency.</param>
        /// <returns>The frequency in Hz.</returns>
        public static Int32 Frequency(string f)
        {
            Int32 frequency;
            ResultTuple result = TryConvertFrequency(f, out frequency);
            if (result.IsOK())
                return frequency;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Parses "&lt;integer&gt; Hz" or "&lt;integer&gt; kHz" into hertz. Example: "12 kHz" gives
        /// 12,000. If the input does not split into two parts, frequency keeps the preset -1. If
        /// the number fails to parse, TryParse has already set it to 0.
        /// </summary>
        public static ResultTuple TryConvertFrequency(string f, out Int32 frequency)
        {
            frequency = -1;

            string[] strSplit = f.Split(' ');

            if (strSplit.Length == 2 && int.TryParse(strSplit[0], out frequency))
            {
                if (strSplit[1] == "Hz")
                {
                    // no changes in value, basis unit is Hz
                }
                else if (strSplit[1] == "kHz")
                {
                    frequency = frequency * Gain2mGainI;
                }
                else
                {
                    return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect unit");
                }
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect parameter");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Frequency Hz to string conversion.
        /// </summary>
        /// <param name="f">The Hz to convert.</param>
        /// <returns>The frequency string.</returns>
        public static string Frequency(Int32 f)
        {
            string frequency;
            ResultTuple result = TryConvertFrequency(f, out frequency);
            if (result.IsOK())
                return frequency;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Values below 1000, including negative ones, print in Hz. Values from 1000 to 999,999
        /// print in kHz using integer division, so 1500 gives "1 kHz" and the remainder is lost.
        /// Values of 1,000,000 and above fail, so the Frequency(Int32) wrapper throws for them.
        /// </summary>
        public static ResultTuple TryConvertFrequency(Int32 f, out string frequency)
        {
            frequency = string.Empty;

            if (f < Gain2mGainI)
            {
                frequency = f + " Hz";
            }
            else if (f >= Gain2mGainI && f < 1000000)
            {
                int tmp = f / Gain2mGainI;
                frequency = tmp + " kHz";
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect value");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Time string to microsecond conversion.
        /// </summary>
        /// <param name="t">The string representing the time.</param>
        /// <returns>The time in microseconds.</returns>
        public static Int64 Time(string t)
        {
            Int64 time;
            ResultTuple result = TryConvertTime(t, out time);
            if (result.IsOK())
                return time;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Parses "&lt;integer&gt; &lt;unit&gt;" with unit µs, ms, s, min or h into microseconds.
        /// Example: "2 min" gives 2 × 60 × 1,000,000 = 120,000,000. The marker from Constants
        /// followed by a space is removed before splitting, so the remaining text must still be
        /// exactly a number and a unit.
        /// </summary>
        public static ResultTuple TryConvertTime(string t, out Int64 time)
        {
            Int32 othersign = 1;
            // When the marker is present, the parsed value is multiplied by 2 after unit scaling.
            if (t.Contains(Constants.wideScth + " "))
            {
                othersign = 2;
                t = t.Replace(Constants.wideScth + " ", string.Empty);
            }

            string[] strSplit = t.Split(' ');
            // An early return here leaves time at 0. After the TryParse below, a failed parse also
            // gives 0, while an unknown unit leaves the unscaled number in time.
            if (strSplit.Length != 2)
            {
                time = 0;
                return ResultTuple.CreateFailTuple("Convert.Time: incorrect parameter");
            }

            if (Int64.TryParse(strSplit[0], out time))
            {
                if (strSplit[1] == "µs")
                {
                    // no changes in value, basis unit is microseconds (µs)
                }
                else if (strSplit[1] == "ms")
                {
                    time *= ms2µs; // convert to µs
                }
                else if (strSplit[1] == "s")
                {
                    time *= s2µs; // convert to µs
                }
                else if (strSplit[1] == "min")
                {
                    time *= min2s * s2µs; // convert to µs
                }
                else if (strSplit[1] == "h")
                {
                    time *= h2min * min2s * s2µs; // convert to µs
                }
                else
                {
                    return ResultTuple.CreateFailTuple("Convert.Time: incorrect unit");
                }

                time *= othersign;
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Time: incorrect parameter");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Time microsecond to string conversion.
        /// </summary>
        /// <param name="t">The microseconds to convert.</param>
        /// <returns>The time string.</returns>
        public static string Time(Int64 t)
        {
            string timeString;
            ResultTuple result = TryConvertTime(t, out timeString);
            if (result.IsOK())
                return timeString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Divides by 1000 up to twice while the value stays exact; the count of divisions chooses
        /// µs, ms or whole seconds. From whole seconds it divides by 60 up to twice, choosing s,
        /// min or h. Example: 7,200,000,000 µs goes to 7200 s, then 120 min, then "2 h", while
        /// 90,000,000 µs stops at "90 s" because 90 is not a multiple of 60. Values below 1000,
        /// including all negative values and zero, stay in µs. This method always succeeds.
        /// </summary>
        public static ResultTuple TryConvertTime(Int64 t, out string timeString)
        {
            long tmp = t;
            int datareceiver = 0;
            // The datareceiver counter holds how many exact steps were taken; it is reused below
            // for the 60-based steps.
            while (tmp >= 1000 && datareceiver < 2)
            {
                if ((tmp % 1000) > 0)
                    break;
                else
                    tmp = tmp / 1000;
                datareceiver++;
            }

            timeString = string.Empty;
            if (datareceiver == 0)
            {
                timeString = tmp + " µs";
            }
            else if (datareceiver == 1)
            {
                timeString = tmp + " ms";
            }
            else if (datareceiver == 2)
            {
                datareceiver = 0;
                while (tmp >= 60 && datareceiver < 2)
                {
                    if ((tmp % 60) > 0)
                        break;
                    else
                        tmp = tmp / 60;
                    datareceiver++;
                }

                if (datareceiver == 0)
                {
                    timeString = tmp + " s";
                }
                else if (datareceiver == 1)
                {
                    timeString = tmp + " min";
                }
                else if (datareceiver == 2)
                {
                    timeString = tmp + " h";
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Time microsecond to string conversion.
        /// </summary>
        /// <param name="t">The microseconds to convert.</param>
        /// <param name="unit">The desired output unit </param>
        /// <returns>The time string.</returns>
        public static string Time(Int64 t, string unit)
        {
            string timeString;
            ResultTuple result = TryConvertTime(t,unit, out timeString);
            if (result.IsOK())
                return timeString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Writes the microsecond value in the requested unit using integer division, which
        /// truncates toward zero. Example: 1500 µs as "ms" gives "1 ms". Only µs, ms, s and min are
        /// accepted; "h" and anything else fail.
        /// </summary>
        public static ResultTuple TryConvertTime(Int64 t, string unit, out string timeString)
        {
            timeString = string.Empty;

            if (unit == "µs")
            {
                timeString = t + " µs";
            }
            else if (unit == "ms")
            {
                t /= 1000;
                timeString = t + " ms";
            }
            else if (unit == "s")
            {
                t /= 1000000;
                timeString = t + " s";
            }
            else if (unit == "min")
            {
                t /= 60000000;
                timeString = t + " min";
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Time: unsupported unit");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Analog signal level string to nV (nano Volt) conversion.
        /// </summary>
        /// <param name="v">The string representing the analog signal level.</param>
        /// <returns>The analog signal level in units of 10^exponent Volt.</returns>
        public static Int64 Voltage(string v, int exponent = -9)
        {
            Int64 voltage;
            ResultTuple result = TryConvertVoltage(v, out voltage, exponent);
            if (result.IsOK())
                return voltage;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Parses "&lt;integer&gt; &lt;unit&gt;" with unit pV, nV, µV, mV or V into units of
        /// 10^exponent volts by multiplying by 10^(unit exponent − exponent). Example with the
        /// default -9: "3 mV" gives 3 × 10^6 = 3,000,000. The product goes through double and is
        /// cast to long, so it truncates toward zero: "1500 pV" at -9 gives 1500 × 10^-3 = 1.5,
        /// which becomes 1.
        /// </summary>
        public static ResultTuple TryConvertVoltage(string v, out Int64 voltage, Int32 exponent = -9) // no digital convert
        {

            Int32 othersign = 1;
            // The test uses the marker from Constants, but only the literal "± " is removed. When
            // the marker is present, the result is multiplied by 2 at the end.
            if (v.Contains(Constants.wideScth + " "))
            {
                othersign = 2;
                v = v.Replace("± ", string.Empty);
            }

            string[] strSplit = v.Split(' ');
            if (strSplit.Length != 2)
            {
                voltage = 0;
                return ResultTuple.CreateFailTuple("Convert.Voltage: incorrect parameter");
            }
            if (!Int64.TryParse(strSplit[0], out voltage))
            {
                return ResultTuple.CreateFailTuple("Convert.Voltage: incorrect parameter");
            }
            
            if (strSplit[1] == "pV") 
            {
                voltage = (long)(voltage * Math.Pow(10, ConversionTruncationExponentLimit - exponent));
            }
            else if (strSplit[1] == "nV")
            {
                voltage = (long)(voltage * Math.Pow(10, -9 - exponent));
            }
            else if (strSplit[1] == "µV")
            {
                voltage = (long)(voltage * Math.Pow(10, -6 - exponent));
            }
            else if (strSplit[1] == "mV")
            {
                voltage = (long)(voltage * Math.Pow(10, -3 - exponent));
            }
            else if (strSplit[1] == "V")
            {
                voltage = (long)(voltage * Math.Pow(10, -exponent));
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Voltage: incorrect unit");
            }

            voltage *= othersign;

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Analog signal level nV (nano Volt) to string conversion.
        /// </summary>
        /// <param name="v">The nV to convert.</param>
        /// <returns>The analog signal level string.</returns>
        public static string Voltage(Int64 v, int exponent = -9)
        {
            string voltageString;
            ResultTuple result = TryConvertVoltage(v, out voltageString, exponent);
            if (result.IsOK())
                return voltageString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Writes a value held in units of 10^exponent volts with the coarsest of pV, nV, µV, mV or
        /// V that still shows it as an exact integer. The value is rescaled first so that the
        /// exponent is a multiple of 3 (or 0 when positive), then divided by 1000 while the
        /// division is exact, but not past volts. Example at -9: 2,500,000 divides once to 2500,
        /// then stops because 2500 % 1000 = 500, so the exponent becomes -6 and the result is "2500
        /// µV". Zero gives "0 nV" at the default exponent.
        /// </summary>
        public static ResultTuple TryConvertVoltage(Int64 v, out string voltageString, Int32 exponent = -9)
        {

            int remdr = exponent % 3;
            Int64 vtmp = v;

            // C# remainders keep the dividend's sign, so only negative exponents that are not
            // multiples of 3 land here. Example: exponent -10 gives a remainder of -1, so the
            // value is multiplied by 10^2 and the exponent becomes -12, which expresses the same
            // voltage in picovolts.
            if (remdr < 0)
            {
                vtmp *= (long)Math.Pow(10, 3 + exponent % 3);
                exponent -= (3 + exponent % 3);
            }
            else if (exponent > 0)
            {
                vtmp *= (long)Math.Pow(10, exponent);
                exponent = 0;
            }

            long tmp = vtmp;
            int dataReceiver = 0;
            // The bound -exponent / 3 is the number of 1000-steps from the normalised exponent up
            // to volts. Example: at -12 that is 4 steps, at 0 it is none. Abs lets negative values
            // divide as well.
            while (System.Math.Abs(tmp) >= 1000 && dataReceiver < -exponent / 3)
            {
                if ((tmp % 1000) != 0)
                    break;
                else
                    tmp = tmp / 1000;
                dataReceiver++;
            }

            int intExponent = (exponent + 3 * dataReceiver);

            // A normalised exponent below -12, such as -15 with a value that is not a multiple of
            // 1000, has no unit label, so formatting fails.
            if (intExponent < ConversionTruncationExponentLimit)
            {
                voltageString = "";
                return ResultTuple.CreateFailTuple("Convert.Voltage: unsupported exponent");
            }

            switch(intExponent)
            {
                case ConversionTruncationExponentLimit:
                    voltageString = tmp + " pV";
                break;
                case -9:
                    voltageString = tmp + " nV";
                break;
                case -6:
                    voltageString = tmp + " µV";
                break;
                case -3:
                    voltageString = tmp + " mV";
                break;
                // Reached for exponent 0, including every positive exponent folded in above.
                default:
                    voltageString = tmp + " V";
                    break;

            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Analog signal level nV (nano Volt) to string conversion.
        /// </summary>
        /// <param name="v">The nV to convert.</param>
        /// <param name="unit">The desired output unit.</param>
        /// <returns>The analog signal level string.</returns>
        public static string Voltage(Int64 v, string unit, int exponent = -9)
        {
            string voltageString;
            ResultTuple result = TryConvertVoltage(v, unit, out voltageString, exponent);
            if (result.IsOK())
                return voltageString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Rescales the value to the requested unit by multiplying by 10^(exponent − unit exponent)
        /// through double, then casting to long, which truncates toward zero. Example at the
        /// default -9: 2,500,000 as "mV" is multiplied by 10^-6, giving 2.5, and prints as "2 mV".
        /// </summary>
        public static ResultTuple TryConvertVoltage(Int64 v, string unit, out string voltageString, Int32 exponent = -9)
        {
            voltageString = string.Empty;

            Int64 tmp = v;

            if (unit == "pV") 
            {
                tmp = (long)(tmp * Math.Pow(10, exponent + 12));
                voltageString = tmp + " pV";
            }
            else if (unit == "nV")
            {
                tmp = (long)(tmp * Math.Pow(10, exponent + 9));
                voltageString = tmp + " nV";
            }
            else if (unit == "µV")
            {
                tmp = (long)(tmp * Math.Pow(10, exponent + 6));
                voltageString = tmp + " µV";
            }
            else if (unit == "mV")
            {
                tmp = (long)(tmp * Math.Pow(10, exponent + 3));
                voltageString = tmp + " mV";
            }
            else if (unit == "V")
            {
                tmp = (long)(tmp * Math.Pow(10, exponent));
                voltageString = tmp + " V";
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Voltage: unsupported unit");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Resistance string to Ohm conversion.
        /// </summary>
        /// <param name="resistance">The string representing the resistance.</param>
        /// <returns>The resistance in Ohm.</returns>
        public static Int64 Resistance(string resistance)
        {
            Int64 resistanceInOhm;
            ResultTuple result = TryConvertResistance(resistance,out resistanceInOhm);
            if (result.IsOK())
                return resistanceInOhm;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Parses "&lt;integer&gt; Ohm" or "&lt;integer&gt; kOhm" into ohms. Example: "4 kOhm"
        /// gives 4000. When the marker from Constants followed by a space is found, every "±" is
        /// removed and the result is doubled. Trim then drops the space left at the front, so the
        /// split still yields two parts.
        /// </summary>
        public static ResultTuple TryConvertResistance(string resistance, out Int64 resistanceInOhm)
        {

            Int32 othersign = 1;
            if (resistance.Contains(Constants.wideScth + " "))
            {
                othersign = 2;
                resistance = resistance.Replace("±", string.Empty);
            }
            resistance = resistance.Trim();

            string[] strSplit = resistance.Split(' ');
            if (strSplit.Length != 2)
            {
                resistanceInOhm = 0;
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect parameter");
            }
            if (Int64.TryParse(strSplit[0], out resistanceInOhm))
            {
                if (strSplit[1] == "Ohm")
                {
                    resistanceInOhm = resistanceInOhm * 1 * othersign;
                }
                else if (strSplit[1] == "kOhm")
                {
                    // The sign factor is folded into the unit factor here; the Ohm branch applies
                    // it directly. Either way, the result is scaled exactly once.
                    resistanceInOhm = resistanceInOhm * (Gain2mGainI * othersign);
                }
                else
                {
                    return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect unit");
                }
            }
            else
            {
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect parameter");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Resistance in Ohm to string conversion.
        /// </summary>
        /// <param name="resistance">The Ohm value to convert.</param>
        /// <returns>The resistance in string format.</returns>
        public static string Resistance(Int64 resistance)
        {
            string resistanceString;
            ResultTuple result = TryConvertResistance(resistance,out resistanceString);
            if (result.IsOK())
                return resistanceString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Values from 1000 up to 999,999 print in kOhm, rounded with midpoints away from zero:
        /// 1500 gives "2 kOhm" and 2499 gives "2 kOhm". Values of 1,000,000 and above fail.
        /// Anything below 1000, including negative values, prints unchanged in Ohm.
        /// </summary>
        public static ResultTuple TryConvertResistance(Int64 resistance, out string resistanceString)
        {
            long tmp = resistance;
            long dataReceiver = 1000;
            if (tmp >= dataReceiver)
            {
                if (resistance < 1000000)
                {
                    resistanceString = (long)Math.Round(((double)resistance / 1000), MidpointRounding.AwayFromZero) + " kOhm";
                    return ResultTuple.CreateOkTuple();
                }

                resistanceString = string.Empty;
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect value");
            }

            resistanceString = resistance + " Ohm";

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Resistance in Ohm to string conversion.
        /// </summary>
        /// <param name="resistance">The Ohm value to convert.</param>
        /// <param name="unit">The desired output unit</param>
        /// <returns>The resistance in string format.</returns>
        public static string Resistance(Int64 resistance, string unit)
        {
            string resistanceString;
            ResultTuple result = TryConvertResistance(resistance, unit, out resistanceString);
            if (result.IsOK())
                return resistanceString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// For kOhm, Math.Round is called without a MidpointRounding argument, so halves round to
        /// even. 2500 gives "2 kOhm" here, where the unit-choosing overload above gives "3 kOhm".
        /// </summary>
        public static ResultTuple TryConvertResistance(Int64 resistance, string unit, out string resistanceString)
        {
            if (unit == "Ohm")
            {
                resistanceString = resistance + " Ohm";
            }
            else if (unit == "kOhm")
            {
                resistanceString = (long)Math.Round(((double)resistance / 1000)) + " kOhm";
            }
            else
            {
                resistanceString = string.Empty;
                return ResultTuple.CreateFailTuple("Convert.Resistance: unsupported unit");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Dose string to pM conversion.
        /// </summary>
        /// <param name="dose">The string representing the dose.</param>
        /// <returns>The dose in pM.</returns>
        public static Int64 Dose(string dose)
        {
            Int64 doseInPicoMole;
            ResultTuple result = TryConvertDose(dose,out doseInPicoMole);
            if (result.IsOK())
                return doseInPicoMole;
            else
                throw new ArgumentException(result.Message);

        }
        /// <summary>
        /// Parses "&lt;integer&gt; &lt;unit&gt;" with unit pM, nM, µM or mM into pM. Example: "3
        /// nM" gives 3000 and "2 mM" gives 2,000,000,000. A failed number parse leaves the out
        /// value at 0, and an unknown unit leaves the unscaled number.
        /// </summary>
        public static ResultTuple TryConvertDose(string dose, out Int64 doseInPicoMole)
        {

            string[] strSplit = dose.Split(' ');
            if (strSplit.Length == 2)
            {
                if (Int64.TryParse(strSplit[0], out doseInPicoMole))
                {
                    if (strSplit[1] == "pM")
                    {
                        // no changes in value, basis unit is pM
                    }
                    else if (strSplit[1] == "nM")
                    {
                        doseInPicoMole = doseInPicoMole * 1000;
                    }
                    else if (strSplit[1] == "µM")
                    {
                        doseInPicoMole = doseInPicoMole * 1000000;
                    }
                    else if (strSplit[1] == "mM")
                    {
                        doseInPicoMole = doseInPicoMole * 1000000000;
                    }
                    else
                    {
                        return ResultTuple.CreateFailTuple("Convert.Dose: incorrect unit");
                    }
                }
                else
                {
                    return ResultTuple.CreateFailTuple("Convert.Dose: incorrect parameter");
                }
            }
            else
            {
                doseInPicoMole = 0;
                return ResultTuple.CreateFailTuple("Convert.Dose: incorrect parameter");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Dose pM (pico Mole) to string conversion.
        /// </summary>
        /// <param name="v">The pM to convert.</param>
        /// <returns>The dose string.</returns>
        public static string Dose(Int64 v)
        {
            string doseString;
            ResultTuple result = TryConvertDose(v,out doseString);
            if (result.IsOK())
                return doseString;
            else
                throw new ArgumentException(result.Message);
        }
        /// <summary>
        /// Divides by 1000 up to three times while the division is exact; the count of divisions
        /// selects pM, nM, µM or mM. Example: 5,000,000 gives 5000, then 5, so the result is "5
        /// µM". 1500 stays "1500 pM". Abs lets negative values take the same path, zero gives "0
        /// pM", and the method always succeeds.
        /// </summary>
        public static ResultTuple TryConvertDose(Int64 doseInPicoMole, out string doseString)
        {
            long tmp = doseInPicoMole;
            int dataReceiver = 0;
            while (System.Math.Abs(tmp) >= 1000 && dataReceiver < 3)
            {
                if ((tmp % 1000) != 0)
                    break;
                else
                    tmp = tmp / 1000;
                dataReceiver++;
            }

            doseString = string.Empty;
            if (dataReceiver == 0)
            {
                doseString = tmp + " pM";
            }
            else if (dataReceiver == 1)
            {
                doseString = tmp + " nM";
            }
            else if (dataReceiver == 2)
            {
                doseString = tmp + " µM";
            }
            else if (dataReceiver == 3)
            {
                doseString = tmp + " mM";
            }

            return ResultTuple.CreateOkTuple();

        }
    }// class
}// namespace
