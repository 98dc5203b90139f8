using System;

namespace BetaScreen
{
	/// <summary>
	/// Definition of the experiment event id's
	/// </summary>
	public abstract class EventDefinitions
	{

		/// <summary>
		/// Enumeration of all possible events.
		/// </summary>
		public enum enExperimentEvent
		{
			Undefined = -1,
			ExperimentStart = 0,
			ExperimentStop = 1,
			CycleStart = 2,
			CycleStop = 3,
			ApplyStart = 4,
			ApplyStop = 5,
			WashInStart = 6,
			WashInStop = 7,
			MeasurementStart = 8,
			MeasurementStop = 9,
			Marker = 10,
		}

		/// <summary>
		/// Gets the event ID.
		/// </summary>
		/// <param name="headstageIndex">Index of the headstage.</param>
		/// <param name="experimentEvent">The experiment event.</param>
		/// <returns>The event ID</returns>
		public static int GetEventID(int headstageIndex, enExperimentEvent experimentEvent)
		{
			// The stride leaves out Undefined: 12 members give 11, so headstage 2 with CycleStop
			// (3) gives 2 * 11 + 3 = 25. Adding a member shifts every ID.
			return headstageIndex * (Enum.GetValues(typeof(enExperimentEvent)).Length - 1) + (int)experimentEvent;
		}
		
		/// <summary>
		/// Gets the id of the headstage an event belongs to.
		/// </summary>
		/// <param name="eventID">The event id.</param>
		/// <param name="numberOfEvents">The number of events (if given)</param>
		/// <returns>The id of the headstage the event belongs to</returns>
		public static int GetExperimentID(int eventID, int? numberOfEvents)
		{
			if (!numberOfEvents.HasValue)
			{
				// Same stride as GetEventID: 25 / 11 = 2.
				return eventID / (Enum.GetValues(typeof(enExperimentEvent)).Length - 1);
			}
			else if (numberOfEvents > 0)
			{
				return eventID / (numberOfEvents.Value);
			}
			else
			{
				// A count of zero or less gives -1 rather than dividing by zero.
				return -1;
			}
		}

		/// <summary>
		/// Gets the type of the event.
		/// </summary>
		/// <param name="eventID">The event id.</param>
		/// <param name="numberOfEvents">The number of events.</param>
		/// <returns>The event type</returns>
		public static enExperimentEvent GetEventType(int eventID, int numberOfEvents)
		{
			if(numberOfEvents > 0)
			{
				// Must be given the same 11 to decode correctly: 25 % 11 = 3, which is CycleStop.
				return (enExperimentEvent)(eventID % numberOfEvents);
			}
			return enExperimentEvent.Undefined;
		}
	}
}
