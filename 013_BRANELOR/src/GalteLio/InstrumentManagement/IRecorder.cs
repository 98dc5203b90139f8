/*
 * Contract for a recorder. Set methods supply the original file name, experiment XML, instrument
 * XML elements, settings HTML, acquisition source, data path and an optional file-name override.
 * Start and stop calls return a ResultTuple and take a flag telling whether a trigger caused them.
 * StopRecorder also receives an I/O-error flag, and StartRecorder an optional file Guid.
 * EvtFileName reports a file name as a string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using CaldaNor;

namespace GalteLio.InstrumentManagement
{
    public interface IRecorder
    {
        void EnableRecorder(bool enable);

        void EnableStartStopTrigger(bool enable);

        void SetOriginalFileName(string originalFileName);

        void SetExperimentXmlString(string serializedInstrumentsAndConnections);

        void SetInstrumentXmlElements(List<XElement> instrumentXmlElements);

        void SetInstrumentSettingsHtml(List<string> instrumentSettingsHtml);

        void SetDataAcquisitionInfo(string name, DeviceID deviceID,
                                    List<ReRecordingInfo> reRecInfo = null);

        ResultTuple StartRecorder(bool fromTrigger, Guid? defineFileGuid);

        ResultTuple StopRecorder(bool isIoError, bool fromTrigger);

        ResultTuple HandleStart(bool fromTrigger);

        ResultTuple HandleStop(bool fromTrigger);

        void SetRecorderTimeFromStandyMode();

        void SetDataPath(string pathToRecorderDataFiles);
        void OverrideFileNameCreation(bool enableOverride, string fileNameOverride);

        event Action<string> EvtFileName;
    }
}
