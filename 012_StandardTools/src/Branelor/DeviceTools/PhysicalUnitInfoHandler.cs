/*
 * Stores a PhysicalUnitConversionFactors object together with sample rate, user gain, ADC zero,
 * ADC bit count, and voltage and display ranges. Unit and Exponent pass straight through to that
 * object, and the setters compute its factor from resolution, range and gain. Write stores
 * everything under a versioned element. Read loads older documents by reading only the fields
 * their version included.
 */
using System;
using System.Xml;

namespace Branelor.DeviceTools
{

    public class PhysicalUnitInfoHandler
    {
        /// <summary>
        /// Only Copy and GetDummyHandler swap in another object. Everything else, including the
        /// Unit and Exponent properties, edits this one.
        /// </summary>
        public PhysicalUnitConversionFactors ConversionFactors { get; private set; }
        public decimal SampleRate { get; set; }
        public decimal UserDefinedGain { get; set; }
        public int AdcZero { get; set; }
        public int NumberOfAdcBits { get; set; }
        public decimal VoltageRangeMinimumInMicroVolt { get; set; }
        public decimal VoltageRangeMaximumInMicroVolt { get; set; }
        public decimal RangeMaximum { get; set; }
        public decimal RangeMinimum { get; set; }
        public string RangeUnit { get; set; }

        public PhysicalUnitInfoHandler()
        {
            ConversionFactors = new PhysicalUnitConversionFactors();
            // Gain starts at one, so SetConversionFactorValues divides by a neutral value until a
            // gain is set.
            UserDefinedGain = decimal.One;
        }


        /// <summary>
        /// The conversion factors are copied into a new object, so the copy's factor, unit or
        /// exponent can change without touching the source.
        /// </summary>
        public static PhysicalUnitInfoHandler Copy(PhysicalUnitInfoHandler puih)
        {
            return new PhysicalUnitInfoHandler
            {
                ConversionFactors = PhysicalUnitConversionFactors.Copy(puih.ConversionFactors),
                SampleRate = puih.SampleRate,
                UserDefinedGain = puih.UserDefinedGain,
                AdcZero = puih.AdcZero,
                NumberOfAdcBits = puih.NumberOfAdcBits,
                VoltageRangeMinimumInMicroVolt = puih.VoltageRangeMinimumInMicroVolt,
                VoltageRangeMaximumInMicroVolt = puih.VoltageRangeMaximumInMicroVolt,
                RangeMaximum = puih.RangeMaximum,
                RangeMinimum = puih.RangeMinimum,
                RangeUnit = puih.RangeUnit
            };
        }

        /// <summary>
        /// Exponent, the ADC fields and the range fields keep their zero defaults, and RangeUnit
        /// stays null.
        /// </summary>
        public static PhysicalUnitInfoHandler GetDummyHandler()
        {
            PhysicalUnitInfoHandler ph = new PhysicalUnitInfoHandler();
            ph.ConversionFactors = new PhysicalUnitConversionFactors();
            ph.ConversionFactors.ConversionFactor = decimal.One;
            ph.SampleRate = new decimal(10000);
            ph.ConversionFactors.Unit = "V";
            return ph;
        }

        public decimal GetConversionFactor()
        {
            return ConversionFactors.ConversionFactor;
        }

        public string Unit
        {
            get
            {
                return ConversionFactors.Unit;
            }
            set
            {
                ConversionFactors.Unit = value;
            }
        }
        public int Exponent
        {
            get
            {
                return ConversionFactors.Exponent;
            }
            set
            {
                ConversionFactors.Exponent = value;
            }
        }

        public decimal GetSampleRate()
        {
            return SampleRate;
        }

        /// <summary>
        /// The resolution argument is the bit count d used by GetDigitToVoltageConversionFactor.
        /// </summary>
        public void SetConversionFactor(int resolution, long voltageRange, decimal gain)
        {
            ConversionFactors.ConversionFactor = GetDigitToVoltageConversionFactor(resolution, voltageRange, gain);
        }

        public void SetSampleRate(decimal sampleRate)
        {
            SampleRate = sampleRate;
        }

        /// <summary>
        /// Multiplies the maximum by 2 and 10^9 in long arithmetic, then divides by the gain and by
        /// 2^d. For d = 16, a maximum of 2 and gain 1: 4,000,000,000 / 65,536 = 61,035.15625. A
        /// zero gain throws DivideByZeroException.
        /// </summary>
        private decimal GetDigitToVoltageConversionFactor(int d, long valtageRangeMax, decimal gain)
        {
            int range = (int)(1L << d);
            return (decimal)(valtageRangeMax * 2 * 1000 * 1000 * 1000) / gain / range;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PhysicalUnitInfoHandler");
            // Read uses this number to decide which optional elements follow, so a new field needs
            // a higher version and a matching branch in Read.
            writer.WriteAttributeString("Version", "3");
            ConversionFactors.Write(writer);
            // Read parses SampleRate and UserDefinedGain with decimal.Parse under the current
            // culture, matching this ToString, so writer and reader need compatible number
            // formats.
            writer.WriteElementString("SampleRate", SampleRate.ToString());
            writer.WriteElementString("UserDefinedGain", UserDefinedGain.ToString());
            writer.WriteElementString("AdcZero", AdcZero.ToString());
            writer.WriteElementString("NumberOfAdcBits", NumberOfAdcBits.ToString());
            writer.WriteElementString("VoltageRangeMinimumInMicroVolt", XmlConvert.ToString(VoltageRangeMinimumInMicroVolt));
            writer.WriteElementString("VoltageRangeMaximumInMicroVolt", XmlConvert.ToString(VoltageRangeMaximumInMicroVolt));
            writer.WriteElementString("RangeMaximum", XmlConvert.ToString(RangeMaximum));
            writer.WriteElementString("RangeMinimum", XmlConvert.ToString(RangeMinimum));
            writer.WriteEndElement(); // PhysicalUnitInfoHandler

        }
        /// <summary>
        /// Takes the version from the start tag before ReadStartElement moves past it. Without the
        /// attribute, the version stays 0, and only the conversion factors, SampleRate and
        /// UserDefinedGain are read. Version 1 adds the ADC fields, 2 adds the voltage range and 3
        /// adds the display range.
        /// </summary>
        public void Read(XmlReader reader)
        {
            int version = 0;
            int count = reader.AttributeCount;
            for (int i = 0; i < count; i++)
            {
                string versionStr = reader.GetAttribute("Version");
                if (versionStr != null)
                {
                    version = Int32.Parse(versionStr);
                }
            }
            reader.ReadStartElement("PhysicalUnitInfoHandler");
            ConversionFactors.Read(reader);
            SampleRate = decimal.Parse(reader.ReadElementContentAsString("SampleRate", string.Empty));
            UserDefinedGain = decimal.Parse(reader.ReadElementContentAsString("UserDefinedGain", string.Empty));

            if (version > 0)
            {
                AdcZero = reader.ReadElementContentAsInt("AdcZero", string.Empty);
                NumberOfAdcBits = reader.ReadElementContentAsInt("NumberOfAdcBits", string.Empty);
            }

            if (version > 1)
            {
                VoltageRangeMinimumInMicroVolt = reader.ReadElementContentAsDecimal("VoltageRangeMinimumInMicroVolt", string.Empty);
                VoltageRangeMaximumInMicroVolt = reader.ReadElementContentAsDecimal("VoltageRangeMaximumInMicroVolt", string.Empty);
            }

            if (version > 2)
            {
                RangeMaximum = reader.ReadElementContentAsDecimal("RangeMaximum", string.Empty);
                RangeMinimum = reader.ReadElementContentAsDecimal("RangeMinimum", string.Empty);
            }
            // Throws XmlException if elements remain beyond what the version announces.
            reader.ReadEndElement();
        }

        /// <summary>
        /// 100 with a gain of 2 gives 50. A zero gain throws DivideByZeroException.
        /// </summary>
        public void SetConversionFactorValues(int resolutionPerDigitInPicoVolt, int adcZeroElectrodeGroup)
        {
            ConversionFactors.ConversionFactor = (decimal)resolutionPerDigitInPicoVolt / UserDefinedGain;
        }

        /// <summary>
        /// Stored as given, without applying UserDefinedGain.
        /// </summary>
        public void SetConversionFactorLorrevex(decimal conversionFactor)
        {
            ConversionFactors.ConversionFactor = conversionFactor;
        }
    }
}
