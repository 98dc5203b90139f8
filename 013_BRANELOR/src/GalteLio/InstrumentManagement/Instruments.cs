/*
 * Keeps the instruments of an experiment as pairs of plug-in metadata and instrument, and answers
 * every lookup by scanning that one list. Stimulator kinds are recognised by the device category
 * string in the metadata, while the other kinds are recognised by the interface the instrument
 * implements. The single-instrument lookups return the earliest added match, or null when there is
 * none. The XML and HTML methods collect each instrument's own string in list order.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The instruments of an experiment, each with the metadata of the plug-in it was created from
    /// </summary>
    public class Instruments
    {
        /// <summary>
        /// Item1 is the metadata of the plug-in and Item2 the instrument; entries stay in the order
        /// they were added.
        /// </summary>
        public List<Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>> InstrumentList { get; private set; }

        public Instruments()
        {
            InstrumentList = new List<Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>>();
        }

        #region device categories

        public static bool IsDataAcquisition(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrument)
        {
            // Categories are compared as strings, so the metadata must carry exactly the string
            // that GetDeviceCategoryString returns for the enum value.
            return instrument.Item1.DeviceCategory == GetDeviceCategoryString(DeviceCategory.DataAcquisition);
        }

        public static bool IsMea2100Stimulator(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrument)
        {
            return instrument.Item1.DeviceCategory == GetDeviceCategoryString(DeviceCategory.StimulatorMEA2100);
        }

        public static bool IsME2100ScuStimulator(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrument)
        {
            return instrument.Item1.DeviceCategory == GetDeviceCategoryString(DeviceCategory.StimulatorME2100Scu);
        }

        public static bool IsW2100Stimulator(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrument)
        {
            return instrument.Item1.DeviceCategory == GetDeviceCategoryString(DeviceCategory.StimulatorW2100);
        }

        #endregion

        public void Add(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrument)
        {
            InstrumentList.Add(instrument);
        }

        public void RemoveInstrument(ISolnenorSuiteInstrument instrument)
        {
            // Both operands are interface references, so == compares identity: every entry holding
            // this same object is removed, but a different object with an equal ID stays.
            InstrumentList.RemoveAll(e => e.Item2 == instrument);
        }

        public ISolnenorSuiteInstrument FindFromID(InstrumentIdentifier instrumentID)
        {
            // Matches by the ID's Equals; gives null when no instrument has the ID.
            return InstrumentList.FirstOrDefault(e => e.Item2.ID.Equals(instrumentID))?.Item2;
        }

        #region instruments by kind

        /// <summary>
        /// The instrument that delivers the data: data acquisition, replayer or explorer
        /// </summary>
        public IDataAcquisition GetDataAcquisition()
        {
            // Any later instrument that also implements the interface is ignored.
            return InstrumentList.Select(e => e.Item2).OfType<IDataAcquisition>().FirstOrDefault();
        }

        public IHardwareDataAcquisition GetHardwareDataAcquisition()
        {
            return InstrumentList.Select(e => e.Item2).OfType<IHardwareDataAcquisition>().FirstOrDefault();
        }

        public List<IDataProcessingInstrument> GetDataProcessingInstruments()
        {
            // Returns an empty list, not null, when no instrument processes data.
            return InstrumentList.Select(e => e.Item2).OfType<IDataProcessingInstrument>().ToList();
        }

        public IOfflineExplorer GetExplorer()
        {
            return InstrumentList.Select(e => e.Item2).OfType<IOfflineExplorer>().FirstOrDefault();
        }

        public IRecorder GetRecorder()
        {
            return InstrumentList.Select(e => e.Item2).OfType<IRecorder>().FirstOrDefault();
        }

        public ISolnenorSuiteInstrument GetRecorderInstrument()
        {
            // The recorder was taken from the instrument items, so this cast only yields null when
            // no recorder is present.
            return GetRecorder() as ISolnenorSuiteInstrument;
        }

        public IReplayer GetReplayer()
        {
            return InstrumentList.Select(e => e.Item2).OfType<IReplayer>().FirstOrDefault();
        }

        public ISolnenorSuiteInstrument GetMea2100Stimulator()
        {
            // Uses the category check as the predicate; the null-conditional gives null when no
            // instrument has this category.
            return InstrumentList.FirstOrDefault(IsMea2100Stimulator)?.Item2;
        }

        public ISolnenorSuiteInstrument GetME2100ScuStimulator()
        {
            return InstrumentList.FirstOrDefault(IsME2100ScuStimulator)?.Item2;
        }

        public ISolnenorSuiteInstrument GetW2100Stimulator()
        {
            return InstrumentList.FirstOrDefault(IsW2100Stimulator)?.Item2;
        }

        #endregion

        /// <summary>
        /// The Instrument elements of all instruments for the experiment setup
        /// </summary>
        public List<XElement> GetInstrumentXmlElements()
        {
            // Each instrument's XML string is parsed back into an element; a string that is not
            // well-formed XML throws and no list is returned.
            return InstrumentList.Select(e => XElement.Parse(e.Item2.GetXmlString())).ToList();
        }

        public List<string> GetInstrumentSettingsHtml()
        {
            return InstrumentList.Select(e => e.Item2.GetSettingsHtmlString()).ToList();
        }
    }
}
