/*
 * Checks the recorder's trigger configuration in two ways. The dialog view model is built around
 * one trigger on a digital event stream and is checked for how it splits the duration, how it
 * handles an empty name, and how it handles a zero duration on OK.
 * TriggerStreamEntityInfos.AddInfo is checked for how many entries each call lists.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using CaldaNor;
using CommonInstruments.CommonRecorder;
using CommonInstruments.CommonRecorder.TriggerConfigurationDialog;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 8: the recorder's trigger configuration: the dialog's view model refuses an empty name and a zero duration,
    /// and the trigger stream entities are listed for the trigger setup.
    /// </summary>
    public class TriggerConfigurationTests
    {
        private static readonly StreamID Digital = DigitalStream();

        private static StreamID DigitalStream()
        {
            var stream = new StreamID(EnStreamType.Event, EnStreamSpecificType.Default, "Digital Events");
            stream.SetSourceInstrument(new InstrumentIdentifier());
            return stream;
        }

        private static DlgTriggerConfigurationViewModel Dialog()
        {
            var streams = new TriggerStreamInfoList();
            streams.Add(Digital, new InstrumentIdentifier(), new InfoStreamEvent());
            // The value 270000 is the post-trigger time in ms, which is 4 min 30 s.
            var configuration = new TriggerConfiguration("Trigger 1", EnTriggerType.EnfTriggerEvtActionAquisition, Digital, Digital, 270000, 0);
            return new DlgTriggerConfigurationViewModel(streams, new List<TriggerConfiguration> { configuration });
        }

        [Fact]
        public void DialogRefusesAnEmptyNameAndAZeroDuration()
        {
            DlgTriggerConfigurationViewModel dialog = Dialog();
            Assert.True(dialog.HandleOkButtonClicked().IsOK());
            Assert.Equal((0, 4, 30), (dialog.DurationHours, dialog.DurationMinutes, dialog.DurationSeconds));

            // An empty name is refused at once by the setter, so the refusal does not wait until
            // OK is pressed.
            Assert.Throws<ArgumentException>(() => dialog.Name = string.Empty);

            // With hours already 0, this makes the whole duration 0, so OK fails.
            dialog.DurationMinutes = 0;
            dialog.DurationSeconds = 0;
            ResultTuple result = dialog.HandleOkButtonClicked();
            Assert.False(result.IsOK());
            Assert.Equal("Duration must not be 0", result.Message);

            dialog.DurationSeconds = 5;
            Assert.True(dialog.HandleOkButtonClicked().IsOK());
            // On OK, the 5 s left in the fields are written back into the configuration as 5000
            // ms.
            Assert.Equal(5000, dialog.triggerSetupTriggerConfigurations[0].PostTriggerTimeMilliSec);
        }

        [Fact]
        public void AddInfoListsOneEntryPerEventEntityOfTheGroup()
        {
            var events = new InfoStreamEvent();
            events.Entities.Add(new InfoEvent { ID = 2, Label = "TTL 2", GroupID = 1 });
            events.Entities.Add(new InfoEvent { ID = 1, Label = "TTL 1", GroupID = 0 });
            var streamInfo = new TriggerStreamInfo(Digital, new InstrumentIdentifier(), events);
            var infos = new TriggerStreamEntityInfos();

            // This call lists both entities, TTL 1 first even though it was added second. The call
            // with group 1 lists only TTL 2. The empty event info adds nothing, and the null adds
            // one entry. That gives 2 + 1 + 0 + 1 = 4.
            infos.AddInfo(streamInfo, events);
            infos.AddInfo(streamInfo, events, 1);
            infos.AddInfo(streamInfo, new InfoStreamEvent());
            infos.AddInfo(streamInfo, null);

            Assert.Equal(4, infos.Infos.Count);
            Assert.Equal(new[] { "TTL 1", "TTL 2", "TTL 2" }, new[] { infos.Infos[0].InfoEvent.Label, infos.Infos[1].InfoEvent.Label, infos.Infos[2].InfoEvent.Label });
            Assert.False(infos.Infos[0].IsSingleInfoEvent);
            Assert.True(infos.Infos[3].IsSingleInfoEvent);
            Assert.Null(infos.Infos[3].InfoEvent);
        }
    }
}
