using Zenject;

namespace Core.QuestSystem
{
	/// <summary>
	/// Fired by EventAggregator with the name of each event it gets.
	/// </summary>
	public class EventAggregatorSignal : Signal<EventAggregatorSignal, string>
	{
	}
}
