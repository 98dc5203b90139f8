/*
 * Ties one headstage's experiment sequence, temperature control and labelling to the inherited
 * analyzer. The constructor builds an InfoHeadstage, passes it to a new ControlExperiment and
 * subscribes to its state, phase-finished and marker-ROI events. Those events become analyzer
 * calls: Starting starts the analyzer's experiment and Stopping stops it, while finished
 * measurement phases and marker ROIs add time windows. Each incoming raw packet first advances
 * experiment progress and then goes to the analyzer. SetDevice and SetAdditionalHardwareInfo fill
 * in device, firmware, label and serial details once the hardware is known.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace BetaScreen
{
    public class ControlHeadstage : ControlBase
    {
        readonly ControlExperiment mControlExperiment;
        readonly TemperatureControl.TemperatureControl mTemperatureControl;

        readonly InfoHeadstage mHeadstageInfo;

        public ControlExperiment ControlExperiment
        {
            get { return mControlExperiment; }
        }

        public TemperatureControl.TemperatureControl TemperatureControl
        {
            get { return mTemperatureControl; }
        }

        public InfoHeadstage HeadstageInfo
        {
            get { return mHeadstageInfo; }
        }

        public ControlHeadstage(int id) : base(id)
        {
            // Must exist before ControlExperiment is built, because the same InfoHeadstage
            // instance is passed into it and later receives the labels, serials and electrodes set
            // here.
            mHeadstageInfo = new InfoHeadstage();
            mControlExperiment = new ControlExperiment(ID, Settings, HeadstageInfo);
            ControlExperiment.EvtState += MControlExperiment_EvtState;
            ControlExperiment.EvtPhaseFinished += MControlExperiment_EvtPhaseFinished;
            ControlExperiment.EvtRoiFromMarker += MControlExperiment_EvtRoiFromMarker;
            

            // Built from the temperature section of the inherited Settings, after the experiment
            // control, and with no event links to it.
            mTemperatureControl = new TemperatureControl.TemperatureControl(Settings.TemperatureControl);
        }

        protected override void UpdateElectrodeInfo()
        {
            // Clears the map and then copies every entry of the inherited Electrodes map, so the
            // shared InfoHeadstage mirrors it with no stale keys.
            HeadstageInfo.Electrodes.Clear();
            foreach (var elctrodeInfo in Electrodes)
            {
                HeadstageInfo.Electrodes.Add(elctrodeInfo.Key, elctrodeInfo.Value);
            }
        }

        public void SetDevice(Branelor.DeviceTools.DeviceID deviceID, int instanceIndex)
        {
            TemperatureControl.SetDevice(deviceID, instanceIndex);
            // Called after SetDevice, so the firmware versions are read from the device that was
            // just set.
            ControlExperiment.Log.HardwareInfo.SetDeviceInfo(deviceID, TemperatureControl.GetFirmwareVersions());
        }

        /// <summary>
        /// The layout information to map deviceID, arrayIndex and arrayName to the physical well / SCU
        /// </summary>
        /// <param name="arrayIndex">The index of the array which belongs to the headstage of this object</param>
        /// <param name="arrayName">The name of the array which belongs to the headstage of this object</param>
        public void SetAdditionalHardwareInfo(Branelor.DeviceTools.DeviceID deviceID,
            Branelor.MeaConfigurations.MeaLayout meaLayout, int arrayIndex, string arrayName, List<Branelor.MeaConfigurations.MeaElectrode> electrodes, bool demoMode)
        {
            var arrayNamePrefix = meaLayout.MultiWellInfo.MultiwellArrayInfo.NamePrefix;
            string prefix = arrayNamePrefix;
            // Only the prefixes A and Y are kept, and any other becomes Well. For example, prefix
            // B with array index 2 on a single-instance SCU is labelled Well 3.
            if (prefix != "A" && prefix != "Y")
            {
                prefix = "Well";
            }



            // A null deviceID counts as not an SCU and falls through to the name-based label.
            if (deviceID?.IsScuDevice() ?? false)
            {
                if (deviceID.IsScuMultiInstance())
                {
                    // The connector index is zero-based, so index 0 with prefix A gives A 1.
                    HeadstageInfo.Label = prefix + " " + (deviceID.GetScuMultiInstanceHeadstageConnectorIndex() + 1);
                    HeadstageInfo.Serial = deviceID.GetScuMultiInstanceHeadstageSerialNumberForVirtualDevice();
                }
                else
                {
                    HeadstageInfo.Label = prefix + " " + (arrayIndex + 1);
                    if (prefix == "Y")
                    {
                        // For Y, the array name replaces the one-based index: with array name X1
                        // the label is Y X1.
                        HeadstageInfo.Label = prefix + " " + arrayName;
                    }

                    HeadstageInfo.Serial = "";
                    // A serial is looked up only when a multi-linear layout exists and electrodes
                    // were given. The first electrode's hardware ID selects it, and otherwise the
                    // serial stays blank.
                    if (meaLayout.MultiWellInfo?.MultiLinearLayoutInfo != null)
                    {
                        if (electrodes.Count > 0)
                        {
                            HeadstageInfo.Serial =
                                meaLayout.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumberForHwID(electrodes.First()
                                    .HardwareID);
                        }
                    }
                }
            }
            else
            {
                HeadstageInfo.Label = prefix + " " + arrayName;
                HeadstageInfo.Serial = "";

                if (demoMode)
                {
                    // In demo mode arrayIndex is used as is, not one-based, so index 2 yields
                    // Simulated SCU 2.
                    HeadstageInfo.Serial = "Simulated SCU " + arrayIndex;
                }
            }
        }

        public override void StartDataProcessing()
        {
            Analyzer.StartAnalysis();
        }

        public override void StopDataProcessing()
        {
            // A running experiment is toggled off before the analyzer is finished.
            if (ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Started)
            {
                ControlExperiment.StartStopExperiment();
            }

            Analyzer.Finish();
        }

        public override void AddElectrodeData(RawDataPacket<int> rawDataPacket)
        {
            // update time stamp
            ControlExperiment.UpdateProgress(rawDataPacket.From, rawDataPacket.To);
            // Progress is advanced from the packet's From and To before the data reaches the
            // analyzer.
            Analyzer.AddData(rawDataPacket);
        }

        void MControlExperiment_EvtPhaseFinished(ControlExperiment.PhaseFinishedEventArgs e)
        {
            // Only measurement phases become analysis windows, and other finished phases are
            // ignored.
            if (e.Phase == InfoPhase.enPhase.Measurement)
            {
                Analyzer.AddMeasurementInfo(e.TimestampFromInMicroSeconds, e.TimestampToInMicroSeconds);
            }
        }

        void MControlExperiment_EvtRoiFromMarker(ControlExperiment.RoiEventArgs e)
        {
            // ROIs taken from markers are forwarded without any condition, through the same
            // analyzer call used for measurement phases.
            Analyzer.AddMeasurementInfo(e.From, e.To);
        }

        void MControlExperiment_EvtState(ControlExperiment.StateEventArgs e)
        {
            // Only the Starting and Stopping transitions are acted on, and any other state is
            // ignored.
            switch (e.CurrentState)
            {
                case ControlExperiment.enExperimentState.Starting:
                    Analyzer.StartExperiment();
                    break;
                case ControlExperiment.enExperimentState.Stopping:
                    Analyzer.StopExperiment();
                    break;
            }
        }
    }
}
