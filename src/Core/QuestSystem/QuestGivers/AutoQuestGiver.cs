/*
 * Adds a quest automatically once every trigger's presence in the event aggregator matches its
 * expected boolean, unless the tracker already marks that quest complete.
 */
namespace Core.QuestSystem.QuestGivers
{
	using System.Collections.Generic;
	using UnityEngine;
	using Zenject;

	public class AutoQuestGiver : IQuestGiver
	{
		private Dictionary<string, bool> _triggers;

		public int QuestID { get; set; }

		public Dictionary<string, bool> Triggers
		{
			get { return _triggers; }
		}

		[Inject] private EventAggregator _eventAggregator;
		[Inject] private QuestGameManager _gameManager;
		[Inject] private QuestTracker _tracker;


		public AutoQuestGiver(int questID, Dictionary<string, bool> triggers)
		{
			QuestID = questID;
			_triggers = triggers;
		}


		public void CheckTriggers()
		{
			// The first mismatch returns with no quest added. An empty trigger dictionary passes
			// straight to the completion check.
			foreach (var trigger in _triggers)
			{
				Debug.Log(" TRIGGER = " + trigger.Key);
				var res = _eventAggregator.IsEventExist(trigger.Key);
				if (res != trigger.Value)
				{
					return;
				}
			}

			if (_tracker.IsComplete(QuestID))
			{
				return;
			}
			_gameManager.AddQuest(_tracker.GetQuest(QuestID));
		}
	}
}
