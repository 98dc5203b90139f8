using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CyriVan;
using SolneNor.Tests.MeaConfigurations;
using Xunit;
using YAXLib;
using State = CyriVan.ButtonPanelItem.EnMeaButtonState;

namespace SolneNor.Tests.CyriVan
{
    /// <summary>
    /// Job 1, selecting MEA/multiwell channels. MultiwellLayoutViewModel and ButtonPanelViewModel hold a
    /// System.Windows.Size, so they do not load without the WPF runtime; these tests drive the logic beneath
    /// them, in the calls the view model makes: MultiwellLayoutSettings (InitializeLayout: InitButtonStates or
    /// SetButtonStates; a button click and SetButtonSelected: SetMeaButtonState; ResetButtonPanelStates:
    /// SetAllMeaButtonStates; each panel: GetMeaButtonElectrodeIDStatesForArrayCatchException) and the
    /// click of a ButtonPanelItem.
    /// </summary>
    public class ChannelSelectionTests
    {
        /// <summary>
        /// The MEA60 layout from the configuration files; in it the electrode IDs are the hardware
        /// IDs 0..59, as the asserts below rely on.
        /// </summary>
        private static MeaLayout Mea60()
        {
            DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(ConfigFolder.Path, "MEA60", out MeaLayout layout);
            return layout;
        }

        /// <summary>Two MEA60 on two head-stages: array 1 has hardware IDs 60..119, electrode n of it is hardware ID 60 + n.</summary>
        private static MeaLayout TwoMea60()
        {
            var configuration = new DataSourceMeaConfiguration();
            configuration.Load(ConfigFolder.Mea2100(DeviceID.EnAdapterType.MEA60), ConfigFolder.Path);
            List<MeaElectrode.EnElectrodeType> sixtyRecording = Enumerable.Repeat(MeaElectrode.EnElectrodeType.Recording, 60).ToList();
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                new List<(string, int, List<MeaElectrode.EnElectrodeType>)> { ("HS1", 60, sixtyRecording), ("HS2", 60, sixtyRecording) },
                out MultiLinearLayoutInfo multiLinear, 60);
            return configuration.CombinePredefined(multiLinear, false, new List<string> { "MEA60", "MEA60" }, "Comb", "MEA", 60);
        }

        [Fact]
        public void SettingsKeepTheStateOfEachHardwareChannelOfA60ElectrodeMea()
        {
            MeaLayout layout = Mea60();
            var settings = new MultiwellLayoutSettings();

            // Every channel starts Selected except the reference, which InitButtonStates leaves
            // Disabled whatever state is passed.
            settings.InitButtonStates(layout, State.Selected);

            // 60 channels, all selected but the reference electrode 15 (hardware ID 30), which cannot be selected
            Dictionary<int, MeaButtonStateInfo> states = settings.GetMeaButtonStates();
            // Keys are hardware IDs; the asserts do not rely on dictionary order, hence OrderBy.
            Assert.Equal(Enumerable.Range(0, 60), states.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 30 }, states.Where(s => s.Value.ButtonState == State.Disabled).Select(s => s.Key));
            Assert.Equal(59, states.Values.Count(s => s.ButtonState == State.Selected));
            // ChannelName is the electrode label, not the key: hardware ID 30 is labelled "15",
            // hardware ID 53 is labelled "87".
            Assert.Equal(("15", "87", 0), (states[30].ChannelName, states[53].ChannelName, states[53].ArrayIndex));

            // a click on electrode 12 (hardware ID 12) unselects it; the panel reads the states by electrode ID
            settings.SetMeaButtonState(0, 12, State.Unselected);
            Dictionary<int, MeaButtonStateInfo> panelStates = settings.GetMeaButtonElectrodeIDStatesForArrayCatchException(0);
            Assert.Equal(60, panelStates.Count);
            // The panel dictionary holds the same MeaButtonStateInfo objects, so a state set
            // through the settings shows in the panel without a reload.
            Assert.Same(states[12], panelStates[12]);
            Assert.Equal(State.Unselected, panelStates[12].ButtonState);

            // the offline filter and spike detector (014) read a selected channel as Set and Yellow
            Assert.True(states[13].ButtonState == State.Set && states[13].ButtonState == State.Yellow);

            // ResetButtonPanelStates(false): every channel of the array unselected
            settings.SetAllMeaButtonStates(0, State.Unselected);
            // The reset also overwrites the Disabled reference, so no state of array 0 stays
            // Disabled.
            Assert.All(states.Values, s => Assert.Equal(State.Unselected, s.ButtonState));
        }

        [Fact]
        public void ElectrodeIdsOfAnArrayAreMappedToTheHardwareIdsOfThatArray()
        {
            MeaLayout layout = TwoMea60();
            var settings = new MultiwellLayoutSettings();
            // Unselected start, but the references of both arrays still come up Disabled.
            settings.InitButtonStates(layout, State.Unselected);

            // electrode 12 of array 1 is hardware ID 72; the references are hardware IDs 30 and 90
            settings.SetMeaButtonState(1, 12, State.Selected);
            Dictionary<int, MeaButtonStateInfo> states = settings.GetMeaButtonStates();
            Assert.Equal(new[] { 72 }, states.Where(s => s.Value.ButtonState == State.Selected).Select(s => s.Key));
            Assert.Equal(new[] { 30, 90 }, states.Where(s => s.Value.ButtonState == State.Disabled).Select(s => s.Key).OrderBy(k => k));
            // ArrayIndex follows the hardware ID: 0..59 is array 0, 60..119 is array 1.
            Assert.Equal((0, 1), (states[12].ArrayIndex, states[72].ArrayIndex));

            // Keyed by electrode ID within array 1: electrode n is hardware ID 60 + n, so 12 gives
            // 72 and 30 gives 90.
            Dictionary<int, MeaButtonStateInfo> second = settings.GetMeaButtonElectrodeIDStatesForArrayCatchException(1);
            Assert.Same(states[72], second[12]);
            Assert.Same(states[90], second[30]);

            // resetting array 1 leaves array 0 alone
            settings.SetAllMeaButtonStates(1, State.Selected);
            // All 60 of array 1, so the Disabled reference 90 is overwritten too; array 0 keeps 59
            // Unselected plus its Disabled reference 30.
            Assert.Equal(60, states.Count(s => s.Key >= 60 && s.Value.ButtonState == State.Selected));
            Assert.Equal(59, states.Count(s => s.Key < 60 && s.Value.ButtonState == State.Unselected));
        }

        [Fact]
        public void StatesOfAnotherLayoutGiveNoPanel()
        {
            var mea60Settings = new MultiwellLayoutSettings();
            mea60Settings.InitButtonStates(Mea60(), State.Selected);
            var settings = new MultiwellLayoutSettings();

            // InitializeLayout(false, ...) with states kept from a single MEA60 for a layout of two
            settings.SetButtonStates(TwoMea60(), mea60Settings.GetMeaButtonStates());

            // The kept states cover hardware IDs 0..59 only, so array 0 gets a full panel of 60.
            Assert.Equal(60, settings.GetMeaButtonElectrodeIDStatesForArrayCatchException(0).Count);
            // Array 1 gets null, not an empty dictionary.
            Assert.Null(settings.GetMeaButtonElectrodeIDStatesForArrayCatchException(1));
        }

        [Fact]
        public void SettingsOfAnInstrumentComeBackFromItsXml()
        {
            MeaLayout layout = Mea60();
            var settings = new MultiwellLayoutSettings { SelectedArrayIndex = 0, MeaID = layout.MeaID };
            settings.InitButtonStates(layout, State.Selected);
            settings.SetMeaButtonState(0, 12, State.Unselected);

            string xml = new YAXSerializer(typeof(MultiwellLayoutSettings)).Serialize(settings);
            var copy = (MultiwellLayoutSettings)new YAXSerializer(typeof(MultiwellLayoutSettings)).Deserialize(xml);
            // The copy gets its own deserialized states back together with the layout, as
            // InitializeLayout does with kept settings.
            copy.SetButtonStates(layout, copy.MeaButtonStates);

            // Version is 1 without being set here.
            Assert.Equal((1, "MEA60"), (copy.Version, copy.MeaID));
            Dictionary<int, MeaButtonStateInfo> states = copy.GetMeaButtonElectrodeIDStatesForArrayCatchException(0);
            // After the round trip the clicked channel is still Unselected, the reference is
            // Disabled and labelled "15", and the others stay Selected.
            Assert.Equal((State.Unselected, State.Disabled, State.Selected, "15"),
                (states[12].ButtonState, states[30].ButtonState, states[13].ButtonState, states[30].ChannelName));
        }

        [Fact]
        public void AClickTogglesTheButtonUnlessTheReceiverRefusesIt()
        {
            var item = new ButtonPanelItem { Valid = true, ButtonState = State.Selected, ButtonBehaviour = ButtonPanelTools.EnButtonBehaviour.States };
            var seen = new List<State>();
            bool refuse = false;
            // The handler records the state the button already shows when the event fires. It can
            // veto the click by clearing ButtonClickSucceeded.
            item.EvtButtonClick += args =>
            {
                seen.Add(args.PanelItem.ButtonState);
                if (refuse)
                {
                    args.PanelItem.ButtonClickSucceeded = false;
                }
            };

            item.Click(false, false);
            Assert.Equal(State.Unselected, item.ButtonState);

            // e.g. the last selected channel: ButtonPanelViewModel refuses, the button goes back
            refuse = true;
            item.Click(false, false);
            // This click went to Selected and the handler saw Selected and refused, so the state
            // went back to Unselected.
            Assert.Equal(State.Unselected, item.ButtonState);
            Assert.Equal(new[] { State.Unselected, State.Selected }, seen);

            // a disabled button and a display-only panel do not answer
            item.ButtonState = State.Disabled;
            item.Click(false, false);
            item.ButtonState = State.Selected;
            item.ButtonBehaviour = ButtonPanelTools.EnButtonBehaviour.DisplayOnly;
            item.Click(false, false);
            // Still two events: neither click reached the handler, and the state set before the
            // last click is kept.
            Assert.Equal((2, State.Selected), (seen.Count, item.ButtonState));
        }
    }
}
