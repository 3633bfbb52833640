using UnityEngine;
using Zenject;

namespace Core.QuestSystem
{
	/// <summary>
	/// just as helper for ui buttons
	/// cant use EventAggregator in event handler menu macros
	/// </summary>
	public class QuestUIReporter : MonoBehaviour
	{
		[Inject]
		EventAggregator _aggregator;

		public void ReportEvent(string action, string value)
		{
			_aggregator.ReportEvent(action, value);
			//try report specific value too
			_aggregator.ReportEvent(action + value, string.Empty);
		}

		public void ReportUIEvent(string value)
		{
			ReportEvent(ActionType.OpenMenu.ToString(), value);
		}
	}
}
