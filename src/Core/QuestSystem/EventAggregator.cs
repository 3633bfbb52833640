using System.Collections.Generic;

namespace Core.QuestSystem
{
	/// <summary>
	/// Remembers which events have happened in this game (the player's signals, e.g. "GetLevel2",
	/// "Tame4", "StatsHealth|30|false", and the UI's reports) and passes each one on through
	/// EventAggregatorSignal, so that the quest givers waiting for it check their triggers.
	/// </summary>
	public class EventAggregator
	{
		private readonly HashSet<string> _events = new HashSet<string>();
		private readonly EventAggregatorSignal _signal;

		public EventAggregator(EventAggregatorSignal signal, PlayerSignal playerSignal)
		{
			_signal = signal;
			playerSignal.Listen(ReportEvent);
		}

		public bool IsEventExist(string eventName)
		{
			return _events.Contains(eventName);
		}

		public void ReportEvent(string eventName)
		{
			_events.Add(eventName);
			_signal.Fire(eventName);
		}

		/// <summary>
		/// The event is the action; its value is not kept.
		/// </summary>
		public void ReportEvent(string action, string value)
		{
			ReportEvent(action);
		}
	}
}
