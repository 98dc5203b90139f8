using System.Collections.Generic;
using CyriVan.LedStateControl;
using CyriVan.Mea6WellArraySelector;
using CyriVan.Mea9WellArraySelector;
using Xunit;
using LedState = CyriVan.LedStateControl.LedButtonCtrlViewModel.EnLedState;

namespace SolneNor.Tests.CyriVan
{
    public class WellArrayAndLedTests
    {
        /// <summary>
        /// Job 2: a well button's command (CommandParameter is its index) announces the array. The 24-well view
        /// model cannot be run here: its SelectedArrayIndex setter walks the RadioButtons of the control, and
        /// compiling it loads PresentationFramework.
        /// </summary>
        [Fact]
        public void AWellButtonAnnouncesItsArrayIndex()
        {
            var sixWell = new Mea6WellArraySelectorViewModel();
            var nineWell = new Mea9WellArraySelectorViewModel();
            var seen = new List<int>();
            // The index arrives as an int, so seen.Add serves as the handler.
            sixWell.EvtSelectedElectrodeArrayChanged += seen.Add;
            nineWell.EvtSelectedElectrodeArrayChanged += seen.Add;

            // CommandParameter arrives as a string and is parsed into the array index.
            sixWell.CmdButtonClick.Execute("4");
            nineWell.CmdButtonClick.Execute("8");

            Assert.Equal(new[] { 4, 8 }, seen);
            // Each view model keeps the announced index as its SelectedArrayIndex.
            Assert.Equal((4, 8), (sixWell.SelectedArrayIndex, nineWell.SelectedArrayIndex));
        }

        /// <summary>
        /// Job 4: the LED button cycles Off, Blinking, On, Off and announces each click.
        /// </summary>
        [Fact]
        public void TheLedButtonCyclesOffBlinkingOn()
        {
            var led = new LedButtonCtrlViewModel(LedState.Off, false);
            var states = new List<LedState>();
            var changed = new List<string>();
            // LedState is read inside the handler, so the list holds the state after each click.
            led.EvtLedButtonClick += e => states.Add(led.LedState);
            led.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            led.CmdButtonClick.Execute(null);
            led.CmdButtonClick.Execute(null);
            led.CmdButtonClick.Execute(null);

            // Three clicks from Off give Blinking, then On, then Off again.
            Assert.Equal(new[] { LedState.Blinking, LedState.On, LedState.Off }, states);
            Assert.True(led.LedOff && !led.LedOn && !led.LedBlink);
            // The first click raises LedState first, then each of the five derived flags, in this
            // order.
            Assert.Equal(new[] { "LedState", "LedInvalid", "LedUnknown", "LedOff", "LedOn", "LedBlink" }, changed.GetRange(0, 6));
        }
    }
}
