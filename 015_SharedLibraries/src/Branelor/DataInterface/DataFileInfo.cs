/*
 * Holds the metadata of a recorded data file and converts it to and from XML with YAXLib. The
 * metadata covers its layouts, recorder start and stop times, time offsets of the recorded data,
 * triggers and device details. Members marked YAXDontSerialize live only in memory and are neither
 * written nor read. The electrode, analog and digital layouts can be set publicly but are read
 * only through internal getters, which the Version 1 helper methods reuse.
 */
using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;
using YAXLib;

namespace Branelor.DataInterface
{
    public class DataFileInfo
    {
        private MeaLayout meaLayoutElectrode;
        private MeaLayout meaLayoutAnalog;
        private MeaLayout meaLayoutDigital;

        public DataFileInfo()
        {
            // New objects are Version 2, while XML without the Version attribute reads back with
            // the default 1.
            Version = 2;
        }

        /// <summary>
        /// When missing from the XML this stays null instead of raising an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<ReRecordingInfo> ReRecordingInfos { get; set; }

        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        public int Version { get; private set; }

        public bool AllInOneFile { get; set; }

        public int MultiwellType { get; set; }

        /// <summary>
        /// 0 when absent; IsMultiLinearLayout treats any positive value as multi-linear.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int MultiLinearType { get; set; }

        /// <summary>
        /// Written as an attribute of the class element; false when absent.
        /// </summary>
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool W2100MultiWell { get; set; }

        /// <summary>
        /// Public only as a setter, read back through GetMeaLayoutElectrode. A missing element
        /// gives a warning, which the ThrowErrorsOnly policy in FromXmlString does not turn into an
        /// exception.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutElectrode
        {
            set { meaLayoutElectrode = value; }
        }

        internal MeaLayout GetMeaLayoutElectrode()
        {
            return meaLayoutElectrode;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutAnalog
        {
            set { meaLayoutAnalog = value; }
        }

        internal MeaLayout GetMeaLayoutAnalog()
        {
            return meaLayoutAnalog;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutDigital
        {
            set { meaLayoutDigital = value; }
        }

        internal MeaLayout GetMeaLayoutDigital()
        {
            return meaLayoutDigital;
        }

        /// <summary>
        /// Layout of the electrode, current and quality streams of a Version 1 file: the electrode layout.
        /// </summary>
        internal MeaLayout GetLayout()
        {
            return GetMeaLayoutElectrode();
        }

        /// <summary>
        /// Layout of the event streams of a Version 1 file: the digital layout.
        /// </summary>
        internal MeaLayout GetEventLayout()
        {
            return GetMeaLayoutDigital();
        }

        /// <summary>
        /// Layout of the spike detector streams of a Version 1 file: the electrode layout.
        /// </summary>
        internal MeaLayout GetSpikeLayout()
        {
            return GetMeaLayoutElectrode();
        }

        /// <summary>
        /// Multiwell configuration of a Version 1 file: the electrode layout.
        /// </summary>
        internal MeaLayout GetMultiWellConfiguration()
        {
            return GetMeaLayoutElectrode();
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutSideband { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutQuality { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutTbsiQuality { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }

        /// <summary>
        /// The round-trip "O" format keeps the full value and its DateTimeKind through
        /// serialization.
        /// </summary>
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStart { get; set; }

        [YAXFormat("O")]
        public DateTime DateTimeRecorderStop { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long FirstTimeStamp { get; set; }

        public long TimeOffsetFirstRecordedData { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long TriggerStart { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long TriggerStop { get; set; }

        /// <summary>
        /// The offset times 10 gives TimeSpan ticks of 100 ns, so offsets are in microseconds: an
        /// offset of 1,000,000 adds 10,000,000 ticks, one second after the recorder start.
        /// </summary>
        [YAXDontSerialize]
        public DateTime DateTimeFirstRecordedData
        {
            get { return DateTimeRecorderStart + new TimeSpan(TimeOffsetFirstRecordedData * 10L); }
        }

        /// <summary>
        /// In the same microsecond units as the offsets; for example 2,000,000 minus 500,000 gives
        /// 1,500,000, which is 1.5 s.
        /// </summary>
        [YAXDontSerialize]
        public long Duration
        {
            get { return TimeOffsetLastRecordedData - TimeOffsetFirstRecordedData; }
        }

        public long TimeOffsetLastRecordedData { get; set; }

        [YAXDontSerialize]
        public DateTime DateTimeLastRecordedData
        {
            get { return DateTimeRecorderStart + new TimeSpan(TimeOffsetLastRecordedData * 10L); }
        }

        public string SwVersion { get; set; }

        public string DataSource { get; set; }

        public Branelor.DeviceTools.DeviceID DeviceID { get; set; }

        /// <summary>
        /// This and the members below are not part of the XML, so they keep their default values
        /// after FromXmlString.
        /// </summary>
        [YAXDontSerialize]
        public Guid FileGuid { get; set; }

        [YAXDontSerialize]
        public DateTime FileDate { get; set; }

        [YAXDontSerialize]
        public string CultureName { get; set; }

        [YAXDontSerialize]
        public NorneMex.Core.Instruments.TriggerHandling.EnTriggerType StartTriggerType { get; set; }

        [YAXDontSerialize]
        public NorneMex.Core.Instruments.TriggerHandling.EnTriggerType StopTriggerType { get; set; }

        [YAXDontSerialize]
        public Guid StartTriggerStreamGuid { get; set; }

        [YAXDontSerialize]
        public Guid StopTriggerStreamGuid { get; set; }

        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString<DataFileInfo>(this);
        }

        /// <summary>
        /// Returns the outcome of the YAXLib conversion and hands the object back through settings;
        /// under ThrowErrorsOnly, errors throw while warnings such as a missing layout do not.
        /// </summary>
        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out DataFileInfo settings)
        {
            return YaxSerialization.FromXmlString<DataFileInfo>(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }

        /// <summary>
        /// True only for positive values; 0, which is also the default for a missing element, and
        /// negative values give false.
        /// </summary>
        public bool IsMultiLinearLayout()
        {
            return MultiLinearType > 0;
        }
    }
}
