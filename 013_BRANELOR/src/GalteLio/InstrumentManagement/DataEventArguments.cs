using Branelor.DataInterface;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Addiational add counter information, to be used with notification event
    /// </summary>
    public class PsthNotificationAddCounterEventArgs
    {
        /// <summary>
        /// Create a new PsthNotificationAddCounterEventArgs
        /// </summary>
        /// <param name="sourceInstrumentID">Notification element instrument</param>
        /// <param name="numberOfTrigger">Number of trigger</param>
        public PsthNotificationAddCounterEventArgs(InstrumentIdentifier sourceInstrumentID,
                                                   int numberOfTrigger)
        {
            SourceInstrumentID = sourceInstrumentID;
            NumberOfTrigger    = numberOfTrigger;
        }
        
        /// <summary>
        /// InstrumentID of element instrument
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; }

        /// <summary>
        /// Number of trigger
        /// </summary>
        public int NumberOfTrigger {get; }
    }

    /// <summary>
    /// Trigger notification for one instrument. All values are set once in the constructor, and
    /// handlers cannot change them.
    /// </summary>
    public class PsthNotificationEventArgs
    {
        /// <summary>
        /// Count of triggers
        /// </summary>
        public int TriggerCount { get; private set; }

        /// <summary>
        /// Receiving instrument
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; private set; }

        /// <summary>
        /// Trigger index start ( also used to indicate reset )
        /// </summary>
        public int TriggerIndex {get; private set;}

        /// <summary>
        /// init
        /// </summary>
        /// <param name="triggerCount">count of triggered events</param>
        /// <param name="sourceInstrumentID">Sender insturment</param>
        /// <param name="triggerIndex"></param>
        public PsthNotificationEventArgs( int triggerCount,
                                          InstrumentIdentifier sourceInstrumentID, 
                                          int triggerIndex)
        {
            this.TriggerCount        = triggerCount;
            this.SourceInstrumentID  = sourceInstrumentID;
            this.TriggerIndex        = triggerIndex; 
        }

    }

    /// <summary>
    /// LED visibility for one instrument; both values are fixed at construction.
    /// </summary>
    public class StatusBarVisibleEventArgs
    {
        /// <summary>
        /// True when LED should be visible, false otherwise
        /// </summary>
        public bool LedVisible { get; private set; }

        public InstrumentIdentifier InstrumentID { get; private set; }

        public StatusBarVisibleEventArgs(InstrumentIdentifier id, bool visible)
        {
            LedVisible = visible;
            InstrumentID = id;
        }
    }

    /// <summary>
    /// ArrayIndex and Layout have public setters, so a handler can change them and later handlers
    /// see the new values. The multi-instance flag and connector index stay fixed.
    /// </summary>
    public class MeaArrayChangedEventArgs : EventArgs
    {
        public MeaArrayChangedEventArgs(bool isMe2100MultiInstance, MeaLayout layout, int arrayIndex, int connectorIndex)
        {
            Layout                 = layout;
            ArrayIndex             = arrayIndex;
            IsMe2100MultiInstance  = isMe2100MultiInstance;
            ConnectorIndex         = connectorIndex;
        }

        /// <summary>
        /// True when the instance is from ME2100
        /// </summary>
        public bool IsMe2100MultiInstance { get; private set; }

        public int ArrayIndex { get; set; }
        public int ConnectorIndex { get; private set; }
        public MeaLayout Layout { get; set; }
    }

    /// <summary>
    /// Immutable; the constructor's arrayIndex is exposed as SelectedArrayIndex.
    /// </summary>
    public class MeaLayoutChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new MeaLayoutChangedEventArgs
        /// </summary>
        /// <param name="deviceID">Selected device</param>
        /// <param name="layout">Selected layout</param>
        /// <param name="arrayIndex">Selected array index</param>
        public MeaLayoutChangedEventArgs(DeviceID deviceID, MeaLayout layout, int arrayIndex)
        {
            DeviceID = deviceID;
            Layout = layout;
            SelectedArrayIndex = arrayIndex;
        }

        public DeviceID DeviceID { get; }
        public MeaLayout Layout { get; }
        public int SelectedArrayIndex { get; }
    }

    public class SampleRateChangedEventArgs : EventArgs
    {
        public SampleRateChangedEventArgs(decimal newSampleRate, long tick)
        {
            NewSampleRate = newSampleRate;
            Tick = tick;
        }

        public decimal NewSampleRate { get; set; }
        public long Tick { get; set; }
        /// <summary>
        /// The constructor does not set this; it stays 0 unless the caller assigns it after
        /// construction.
        /// </summary>
        public int InstanceIndex { get; set; }
    }

    public class StgStatusChangedEventArgs
    {
        #region constructor

        /// <summary>
        /// IList of Status per StimulusID (0..512), equals to stimulus number -1
        /// - 0 Stimulator disconnected
        /// - 1 Stimulator connected, idle
        /// - 2 Stimulator connected, running (or downloading stimulus)
        /// </summary>
        /// <param name="status">Dictionary of existing stimuli and their status</param>
        /// <param name="activeStimulusIDs">List of activated stimuli in the ME2100 (stimulus id = slot numbers)</param>
        /// <param name="stgDeviceID">The DeviceID of the related STG device.</param>
        public StgStatusChangedEventArgs(Dictionary<int, EnStgStatus> status, List<int> activeStimulusIDs, DeviceID stgDeviceID)
        {
            // Keeps the list and dictionary passed in, not copies, so later changes by the sender
            // show up in these arguments.
            this.activeStimulusIDs = activeStimulusIDs;
            Status = status;
            StgDeviceID = stgDeviceID;
        }

        #endregion

        #region types

        public enum EnStgStatus
        {
            Disconnected = 0,
            Idle = 1,
            Running = 2
        }

        #endregion

        /// <summary>
        /// Keyed by stimulus ID, which is the stimulus number minus 1, e.g. stimulus 1 is key 0.
        /// </summary>
        public Dictionary<int, EnStgStatus> Status { get; }


        /// <summary>
        /// unique ID of Stimulus device
        /// </summary>
        public DeviceID StgDeviceID { get; }


        #region properties

        /// <summary>
        /// True when at least one stimulator is connected, otherwise false
        /// </summary>
        public bool AtLeastOneStimulatorIsConnected
        {
            get
            {
                // Looks at every entry in Status, while the running and disconnected checks count
                // only active stimulus IDs. An empty Status gives false.
                foreach (var value in Status.Values)
                {
                    if (value != EnStgStatus.Disconnected)
                    {
                        return  true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when at least one stimulator is running, otherwise false
        /// </summary>
        public bool AtLeastOneStimulatorIsRunning
        {
            // Only stimuli in the active list count, unless that list is null.
            get { return IsAnyStimulusActive(EnStgStatus.Running); } 
        }

        /// <summary>
        /// True when at least one stimulator is disconnected, otherwise false
        /// </summary>
        public bool AtLeastOneStimulatorIsDisconnected
        {
            get { return IsAnyStimulusActive(EnStgStatus.Disconnected); }
        }

		#endregion

		#region private methods

        /// <summary>
        /// Checks if any active stimlulusID has the given status.
        /// </summary>
        /// <param name="status">stimulusID status</param>
        /// <returns>true if any active stimulusID has the given status, else false.</returns>
        private bool IsAnyStimulusActive(EnStgStatus status)
        {
            // A null active list makes every stimulus count. An empty list matches nothing, so the
            // result is false. The loop stops at the first match.
            bool returnValue = false;

            foreach (var pair in Status)
            {
				if (pair.Value == status)
				{
					if (activeStimulusIDs != null)
					{
						if (activeStimulusIDs.Contains(pair.Key))
						{
							returnValue = true;
							break;
						}
					}
					else
					{
                        returnValue = true;
						break;
					}
				}
            }

            return returnValue;
        }

		#endregion
		#region members

		/// <summary>
		/// List of stimulus IDs which are activated in the ME2100
		/// </summary>
		private readonly List<int> activeStimulusIDs;

		#endregion
	}

    /// <summary>
    /// Holds the states of up to four headstages.
    /// </summary>
    public class StgW2100StatusChangedEventArgs
    {
        #region constructor
        public StgW2100StatusChangedEventArgs(HeadstageState hs1 = null, HeadstageState hs2 = null, HeadstageState hs3 = null, HeadstageState hs4 = null)
        {
            // Null arguments are skipped, so list positions do not map to hs1..hs4: passing only
            // hs1 and hs3 gives two entries. Use TimeSlotNumber to tell headstages apart.
            this.HeadstageStates = new List<HeadstageState>();
            if (hs1 != null)
                this.HeadstageStates.Add(hs1);
            if (hs2 != null)
                this.HeadstageStates.Add(hs2);
            if (hs3 != null)
                this.HeadstageStates.Add(hs3);
            if (hs4 != null)
                this.HeadstageStates.Add(hs4);
        }
        #endregion

        #region Types
        public class HeadstageState
        {
            /// <summary>
            /// Both channels start as not running; callers set the flags afterwards.
            /// </summary>
            public HeadstageState(int timeSlotNumber)
            {
                this.TimeSlotNumber = timeSlotNumber;
                this.Channel1Running = false;
                this.Channel2Running = false;
            }

            public int TimeSlotNumber { get; private set; }
            public bool Channel1Running { get; set; }
            public bool Channel2Running { get; set; }
        }
        #endregion

        /// <summary>
        /// Gets the headstage and channel states (running/not running) separated by headstages.
        /// </summary>
        public List<HeadstageState> HeadstageStates { get; private set; }
    }
    public class StimGuiStateChangedEventArgs
    {
        #region constructor

        public StimGuiStateChangedEventArgs(DeviceID devID, string startStopAllDescription, bool startStopAllEnabled, int numberOfStgsRunning, int numberOfAllStgsRunning, bool downloadAndStart, bool startStgAllowed, bool stopStgAllowed, Dictionary<int, bool> stimulusDefined)
        {
            this.DeviceID = devID;
            this.StartStopAllDescription = startStopAllDescription;
            this.StartStopAllEnabled = startStopAllEnabled;
            this.NumberOfStgsRunning = numberOfStgsRunning;
            this.NumberOfAllStgsRunning = numberOfAllStgsRunning;
            this.DownloadAndStart = downloadAndStart;
            this.StartStgAllowed = startStgAllowed;
            this.StopStgAllowed = stopStgAllowed;
            // Copied, so later changes by the sender do not reach handlers. A null argument leaves
            // StimulusDefined null.
            if (stimulusDefined != null)
                 this.StimulusDefined = new Dictionary<int, bool>(stimulusDefined);           
        }

        public DeviceID DeviceID { get; }

        public string StartStopAllDescription { get; private set; }

        public bool StartStopAllEnabled { get; private set; }

        public int NumberOfStgsRunning { get; private set; }

        public int NumberOfAllStgsRunning { get; private set; }

        public bool DownloadAndStart { get; private set; }

        public bool StartStgAllowed { get; private set; }

        public bool StopStgAllowed { get; private set; }

        public Dictionary<int, bool> StimulusDefined{ get; private set; }


        #endregion
	}

    /// <summary>
    /// Additional addcounter information , to be used with notification event
    /// </summary>
    public class SweepNotificationAddCounterEventArgs
    {
        /// <summary>
        /// Create a new SweepNotificationAddCounterEventArgs
        /// </summary>
        /// <param name="sourceInstrumentID">Notification element instrument</param>
        /// <param name="numberOfTrigger">Number of trigger</param>
        public SweepNotificationAddCounterEventArgs(InstrumentIdentifier sourceInstrumentID,
                                                    int numberOfTrigger)
        {
            SourceInstrumentID = sourceInstrumentID;
            NumberOfTrigger = numberOfTrigger;
        }

        /// <summary>
        /// InstrumentID of element instrument
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; }

        /// <summary>
        /// Number of trigger
        /// </summary>
        public int NumberOfTrigger { get; }
    }


    public class SweepNotificationEventArgs
    {
        /// <summary>
        /// Sweep count
        /// </summary>
        public int SweepCount { get; private set; }

        /// <summary>
        /// Receiving instrument
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; private set; }

        /// <summary>
        /// Trigger index start ( also used to indicate reset )
        /// </summary>
        public int TriggerIndex { get; private set; }

        /// <summary>
        /// init
        /// </summary>
        /// <param name="sweepCount">Sweep count</param>
        /// <param name="sourceInstrumentID">Source instrument</param>
        /// <param name="triggerIndex">Trigger index</param>
        public SweepNotificationEventArgs(int sweepCount,
                                          InstrumentIdentifier sourceInstrumentID,
                                          int triggerIndex)
        {
            this.SweepCount = sweepCount;
            this.SourceInstrumentID = sourceInstrumentID;
            this.TriggerIndex = triggerIndex;
        }
    }

    /// <summary>
    /// Connects a sync port of the Out instrument to a sync port of the In instrument.
    /// </summary>
    public class SyncConnection : IEquatable<SyncConnection>
    {
        public SyncPortID InSyncPortID { get; private set; }
        public InstrumentIdentifier InInstrument { get; private set; }
        public SyncPortID OutSyncPortID { get; private set; }
        public InstrumentIdentifier OutInstrument { get; private set; }
        /// <summary>
        /// Gets the value indicates that the Sync Connection is hidden in GUI
        /// </summary>
        public bool IsHidden { get; private set; }

        /// <summary>
        /// Leaves every member unset; InitializeFromSerialization fills in the ports and
        /// instruments afterwards.
        /// </summary>
        public SyncConnection()
        {
        }

        public SyncConnection(InstrumentIdentifier outInstr, SyncPortID outSyncPortID, InstrumentIdentifier inInstr, SyncPortID inPort, bool isHidden)
        {
            InSyncPortID = inPort;
            InInstrument = inInstr;
            OutSyncPortID = outSyncPortID;
            OutInstrument = outInstr;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// IsHidden is not among the parameters, so it keeps its current value.
        /// </summary>
        public void InitializeFromSerialization(InstrumentIdentifier outInstrID, SyncPortID outSyncPortID, InstrumentIdentifier inInstrID, SyncPortID inSyncPortID)
        {
            InSyncPortID = inSyncPortID;
            InInstrument = inInstrID;
            OutSyncPortID = outSyncPortID;
            OutInstrument = outInstrID;
            IsHidden = this.IsHidden;
        }

        #region IEquatable<SyncConnection> Members

        /// <summary>
        /// IsHidden takes no part in equality, so two connections that differ only in visibility
        /// are equal.
        /// </summary>
        public bool Equals(SyncConnection other)
        {
            if (InSyncPortID.Equals(other.InSyncPortID))
                if (InInstrument.Equals(other.InInstrument))
                    if (OutSyncPortID.Equals(other.OutSyncPortID))
                        return OutInstrument.Equals(other.OutInstrument);
            return false;
        }

        #endregion

        public override string ToString()
        {
            return DebugPrint();
        }

        public string DebugPrint()
        {
            // Example: out instrument "A", instance 1, port type X, connected to in instrument
            // "B", instance 2, port type Y, gives "A (1) | X ---> B (2) | Y".
            return string.Format("{0} ({4}) | {1} ---> {2} ({5}) | {3}",
                OutInstrument.UniqueName, OutSyncPortID.SyncPortType,
                InInstrument.UniqueName,  InSyncPortID.SyncPortType,
                OutInstrument.Instance, InInstrument.Instance);
        }

        public string GetXmlString()
        {
            return NorneMex.Utilities.YaxSerialization.ToXmlString(this);
        }
    }

    /// <summary>
    /// Carries no data; raising the event is the whole message.
    /// </summary>
    public class W2100AudioSettingsChangedEventArgs
    {
		#region constructor
		public W2100AudioSettingsChangedEventArgs()
        {
        }

        #endregion
    }

    public class W2100HeadstageChangedEventArgs : EventArgs
    {
        public W2100HeadstageChangedEventArgs(List<W2100StgInfo> w2100StgInfo)
        {
            // Stores the caller's list itself, and the public setter lets handlers replace it.
            this.W2100StgInfo = w2100StgInfo;            
        }

        public List<W2100StgInfo> W2100StgInfo { get; set; }
    }
}
