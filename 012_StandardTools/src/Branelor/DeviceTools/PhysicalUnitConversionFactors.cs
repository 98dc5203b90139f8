/*
 * Holds a decimal conversion factor with a unit string and an integer exponent. It can copy them,
 * split the factor into a long value and an exponent, and round-trip all three through a small XML
 * element.
 */
using System;

namespace Branelor.DeviceTools
{
    public class PhysicalUnitConversionFactors
    {
        public decimal ConversionFactor { get; set; }
        public string Unit { get; set; }
        public int Exponent { get; set; }
        public PhysicalUnitConversionFactors()
        {
            Unit = "unknown";
        }

        /// <summary>
        /// A null argument throws NullReferenceException.
        /// </summary>
        public static PhysicalUnitConversionFactors Copy(PhysicalUnitConversionFactors puc)
        {
            return new PhysicalUnitConversionFactors
            {
                ConversionFactor = puc.ConversionFactor,
                Unit = puc.Unit,
                Exponent = puc.Exponent
            };
        }
        /// <summary>
        /// A whole factor converts directly with exponent 0, so 5 with Exponent -3 gives (5, -3,
        /// Unit). A fractional factor goes through CaldaNor.Convert.DecimalFractionToLongExp, whose
        /// exponent result is added to Exponent.
        /// </summary>
        public Tuple<long, int, string> GetConversionFactorAsLongIntegralWithExp()
        {
            long cf = 0;
            int exp = 0;
            try
            {
                if (ConversionFactor % 1 == 0)
                {
                    cf = decimal.ToInt64(ConversionFactor);
                }
                else
                {
                    var tuple = CaldaNor.Convert.DecimalFractionToLongExp(ConversionFactor, int.MinValue);
                    cf = tuple.Item1;
                    exp = tuple.Item2;
                }
            }
            catch (OverflowException ex)
            {
                // decimal.ToInt64 raises this when a whole factor lies outside the long range. It
                // is logged, then rethrown unchanged.
                Console.WriteLine(ex);
                throw;
            }

            return new Tuple<long, int, string>(cf, exp + Exponent, Unit);
        }


        public void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("ConversionFactors");
            writer.WriteStartElement("ConversionFactor");
            writer.WriteValue(ConversionFactor);
            writer.WriteEndElement();
            writer.WriteElementString("Unit", Unit);
            writer.WriteStartElement("Exponent");
            writer.WriteValue(Exponent);
            writer.WriteEndElement();
            writer.WriteEndElement(); // ConversionFactors
        }
        /// <summary>
        /// Expects exactly Write's order, ConversionFactor, Unit, Exponent, with no namespace. It
        /// consumes the closing tag.
        /// </summary>
        public void Read(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement("ConversionFactors");
            decimal cf = reader.ReadElementContentAsDecimal("ConversionFactor", "");
            ConversionFactor = cf;
            Unit = reader.ReadElementContentAsString("Unit", "");
            Exponent = reader.ReadElementContentAsInt("Exponent", "");
            reader.ReadEndElement();
        }


    }
}
