using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using YAXLib;
using WpfTools.MVVM;
using System.Diagnostics;

namespace CyriVan
{
    /// <summary>
    /// Multiwell Layout Settings where the information of each electrode is saved
    /// </summary>
    public class MultiwellLayoutSettings
    {
        /// <summary>Gets MEA layout</summary>
        Branelor.MeaConfigurations.MeaLayout meaLayout;

        /// <summary>Get xml version</summary>
        public int Version { get; private set; }

        /// <summary>Get or set MeaArray ID</summary>
        public int SelectedArrayIndex { get; set; }

        /// <summary>Get or set Array Row ID</summary>
        public int SelecteArrayRow { get; set; }

        /// <summary>Get or set Array Column ID</summary>
        public int SelecteArrayColumn { get; set; }

        /// <summary>Get or set Mea-ID</summary>
        public string MeaID { get; set; }
        
        /// <summary>List with channel states</summary>
        [YAXDictionary(EachPairName = "ChannelState", KeyName = "HardwareID", ValueName = "MeaButtonStateInfo")]
        public Dictionary<int, MeaButtonStateInfo> MeaButtonStates { get; private set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MultiwellLayoutSettings()
        {
            Version = 1;
        }

        /// <summary>
        /// Initialises the button states for all multiwells (links HardwareIds to electrodeIDs)
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="buttonState"></param>
        public void InitButtonStates(Branelor.MeaConfigurations.MeaLayout layout, ButtonPanelItem.EnMeaButtonState buttonState = ButtonPanelItem.EnMeaButtonState.Selected)
        {
            // Replaces every earlier state. The stored layout is needed by the lookup methods
            // below, which fail until this method or SetButtonStates has run.
            this.meaLayout = layout;
            this.MeaButtonStates = new Dictionary<int, MeaButtonStateInfo>();
            // Add throws if the layout yields the same hardware ID twice.
            foreach (var hardwareId in meaLayout.GetElectrodeHardwareIDs())
            {
                var buttonStateInfo = new MeaButtonStateInfo();
                buttonStateInfo.ArrayIndex = layout.GetArrayFromHardwareID(hardwareId);
                // Reference electrodes are always Disabled, whatever buttonState is passed.
                if (meaLayout.GetElectrodeFromHardwareID(hardwareId).ElectrodeType == MeaElectrode.EnElectrodeType.RefElectrode)
                {
                    buttonStateInfo.ButtonState = ButtonPanelItem.EnMeaButtonState.Disabled; //Reference Electrodes always disabled for selectable electrodes in the screen
                }
                else
                {
                    buttonStateInfo.ButtonState = buttonState;
                }
                buttonStateInfo.ChannelName = layout.GetElectrodeFromHardwareID(hardwareId).Name;
                MeaButtonStates.Add(hardwareId, buttonStateInfo);
                                
            }
        }
        public void SetButtonStates(Branelor.MeaConfigurations.MeaLayout layout, Dictionary<int, MeaButtonStateInfo> buttonStates)
        {
            this.meaLayout = layout;
            // Keeps the caller's dictionary itself, so later changes on either side are shared.
            this.MeaButtonStates = buttonStates;
        }
        /// <summary>
        /// Set a MeaButtonState for a specific electrode, i.e. on button Clicked events in the GUI, or select another layout screen
        /// </summary>
        /// <param name="multiwellIndex">the current multiwell-Index</param>
        /// <param name="electrodeID">The ElectrodeID (from layout file)</param>
        /// <param name="state">The meaButtonState</param>
        public void SetMeaButtonState(int multiwellIndex, int electrodeID, ButtonPanelItem.EnMeaButtonState state)
        {
            // An ID pair with no entry makes the indexer throw KeyNotFoundException.
            var hardwareID = meaLayout.GetHardwareID(multiwellIndex, electrodeID);
            MeaButtonStates[hardwareID].ButtonState = state;
        }
        /// <summary>
        /// Sets the meaButtonState for all Electrode positions in mulwiwell array at multiwellIndex
        /// </summary>
        /// <param name="multiwellIndex"></param>
        /// <param name="state"></param>
        public void SetAllMeaButtonStates(int multiwellIndex, ButtonPanelItem.EnMeaButtonState state)
        {
            foreach (var hardwareId in meaLayout.GetHardwareIDsForArray(multiwellIndex))
            {
                MeaButtonStates[hardwareId].ButtonState = state;
            }
        }
        /// <summary>
        /// Returns a list of MeaButtonStates for all hardwareId
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, MeaButtonStateInfo> GetMeaButtonStates()
        {
            // Returns the live dictionary, not a copy.
            return MeaButtonStates;
        }


        /// <summary>
        /// Returns a list of MeaButtonStates for all hardwareId and replaces KeyNotFoundException if error occurs
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, MeaButtonStateInfo> GetMeaButtonElectrodeIDStatesForArrayCatchException(int multiWellID)
        {
            // Missing states do not stop the loop, but any single one makes the whole result null.
            bool exception = false;
            try
            {
                Dictionary<int, MeaButtonStateInfo> buttonStates = new Dictionary<int, MeaButtonStateInfo>();
                foreach (var hardwareId in meaLayout.GetHardwareIDsForArray(multiWellID))
                {
                    // This test depends only on multiWellID, so every electrode in one call takes
                    // the same branch.
                    if (meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[multiWellID].IsPlaceholder)
                    {
                        var electrodeId = meaLayout.GetElectrodeIDForArray(multiWellID, hardwareId);
                        MeaButtonStateInfo info = new MeaButtonStateInfo()
                        {
                            ArrayIndex = multiWellID
                        };
                        // Placeholder entries are built fresh on each call and never stored, so
                        // state changes made on them are lost.
                        info.ButtonState = ButtonPanelItem.EnMeaButtonState.Disabled; //Default value is always disabled in placeholders
                        info.ChannelName = meaLayout.GetNameFromElectrodeId(electrodeId, multiWellID);
                        // The result is keyed by electrode ID, unlike MeaButtonStates, which is
                        // keyed by hardware ID. A duplicate electrode ID throws ArgumentException,
                        // which is not caught here.
                        buttonStates.Add(electrodeId, info);
                    }
                    else
                    {
                        var electrodeId = meaLayout.GetElectrodeIDForArray(multiWellID, hardwareId);

                        if (this.MeaButtonStates.ContainsKey(hardwareId))
                        {
                            // Shares the stored object, so changing ButtonState on a returned
                            // entry changes the settings too.
                            buttonStates.Add(electrodeId, this.MeaButtonStates[hardwareId]);
                        }
                        else
                        {
                            exception = true;
                            continue;
                        }
                    }
                }
                if (exception)
                {
                    return null;
                }
                return buttonStates;
            }
            catch (KeyNotFoundException e)
            {
                // Only KeyNotFoundException, for example from an unknown well index, is turned
                // into a logged warning and null. Other exceptions propagate.
                Trace.TraceWarning("GetMeaButtonElectrodeIDStatesForArray: {0}", e.Message);
                return null;
            }
        }
    }
}
