/*
 * Holds one profile's temperature-control settings: a profile ID, a target temperature that
 * defaults to 36, and two flags. It saves and restores them as a single XML element. Every
 * assignment to TargetTemperature raises EvtTemperatureChanged with the ID current at that moment,
 * including assignments made by the constructor, the copy methods and Read.
 */
using Branelor.DeviceTools;
using MeaConfigurations;
using System;
using System.Globalization;
using System.Xml;

namespace BetaScreen.TemperatureControl
{
    public class PropertyTemperatureControl
    {
        #region Structure of the settings file

        private const int c_version = 1;
        private const string c_XmlElementName = "PropertyTemperatureControl";

        #endregion Structure of the settings file

        #region Member variables

        /// <summary>
        /// Backing field, so that the property setter can raise the change event after storing the
        /// value.
        /// </summary>
        private double m_TargetTemperature;

        public class TargetTemperatureChangedEventArgs : EventArgs
        {
            public int ID { get; }
            public double Temperature { get; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="id">Profile ID</param>
            /// <param name="temperature">Target temperature in degrees celcius.</param>
            public TargetTemperatureChangedEventArgs(int id, double temperature)
            {
                ID = id;
                Temperature = temperature;
            }
        }

        public event Action<TargetTemperatureChangedEventArgs> EvtTemperatureChanged;

        #endregion Member variables

        #region Public members for the settings

        public PropertyTemperatureControl() : this(-1)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Profile ID</param>
        public PropertyTemperatureControl(int id)
        {
            ID = id;
            // 36 is the same fallback that Read uses when the stored temperature cannot be parsed.
            TargetTemperature = 36;
            HardwareWithIntegratedTemperatureControl = false;
            IsConnected = false;
        }

        public int ID { get; private set; }

        public double TargetTemperature
        {
            get => m_TargetTemperature;
            set
            {
                m_TargetTemperature = value;
                // Raised on every set, even when the value is unchanged; TemperatureControl
                // forwards it to the hardware as a new setpoint.
                EvtTemperatureChanged?.Invoke(new TargetTemperatureChangedEventArgs(ID, TargetTemperature));
            }
        }

        public bool HardwareWithIntegratedTemperatureControl { get; set; }

        public bool IsConnected { get; set; }

        #endregion Public members

        #region XML settings file read / write methods

        /// <summary>
        /// Copies only the target temperature and still raises the change event; the ID and both
        /// flags keep their current values.
        /// </summary>
        public void CopyUserConfigFrom(PropertyTemperatureControl source)
        {
            TargetTemperature = source.TargetTemperature;
        }

        public void DeepCopy(PropertyTemperatureControl other)
        {
            ID = other.ID;
            // Assigned after ID, so the raised event carries the copied ID rather than the old
            // one.
            TargetTemperature = other.TargetTemperature;
            HardwareWithIntegratedTemperatureControl = other.HardwareWithIntegratedTemperatureControl;
            IsConnected = other.IsConnected;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(c_XmlElementName);
            writer.WriteAttributeString(MeaConfigurations.XmlConstants.C_VersionStr, c_version.ToString());
            writer.WriteElementString(XmlConstants.C_XmlProfileSettingsID, ID.ToString());
            // Invariant culture writes 36.5 as "36.5" whatever the locale, which matches the
            // invariant parse in Read.
            writer.WriteElementString(XmlConstants.C_XmlTargetTemperature, TargetTemperature.ToString(CultureInfo.InvariantCulture));
            // bool.ToString writes "True" or "False", which bool.Parse in Read accepts.
            writer.WriteElementString(XmlConstants.C_XmlHardwareWithIntegratedTemperatureControl, HardwareWithIntegratedTemperatureControl.ToString());
            writer.WriteElementString(XmlConstants.C_XmlIsConnected, IsConnected.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // The reader must start just before this element; IsStartElement skips whitespace and
            // comments up to it, and the name check below rejects any other element.
            reader.Read();
            reader.IsStartElement();

            if (c_XmlElementName != reader.Name)
                throw new FieldAccessException(Resources.Strings.ErrorInitConfigFromXml);

            // A missing or non-integer version attribute throws here.
            int.Parse(reader.GetAttribute(MeaConfigurations.XmlConstants.C_VersionStr));

            reader.Read();
            while (!reader.EOF)
            {
                // Stopping at this element's own end tag leaves any following sibling content for
                // the caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == c_XmlElementName)
                    break;

                // Empty elements such as <X/> are stepped over. The ReadElementContentAs calls
                // move past their element themselves, so only the other branches call Read.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (XmlConstants.C_XmlProfileSettingsID == reader.Name)
                        ID = reader.ReadElementContentAsInt();
                    else if (XmlConstants.C_XmlTargetTemperature == reader.Name)
                        TargetTemperature = double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                            ? value : 36;
                    else if (XmlConstants.C_XmlHardwareWithIntegratedTemperatureControl == reader.Name)
                        HardwareWithIntegratedTemperatureControl = bool.Parse(reader.ReadElementContentAsString());
                    else if (XmlConstants.C_XmlIsConnected == reader.Name)
                        IsConnected = bool.Parse(reader.ReadElementContentAsString());
                    else
                        reader.Read();
                }
                else
                    reader.Read();
            }
        }

        #endregion XML settings file read / write methods
    }
}
