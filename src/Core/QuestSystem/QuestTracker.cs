/*
 * Builds quest and quest-giver objects from the data controller's configuration, rebuilds them
 * whenever configs reload, and sends incoming event names to the givers whose triggers use them.
 * Construct runs on injection and subscribes to three things: the event signal, config reloads and
 * the static quest-removal event. OnDisable removes all three. Givers are indexed by trigger key,
 * so each event calls CheckTriggers only on matching givers. The IDs of removed non-repeatable
 * quests collect in a set that a reload does not clear.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Zenject;
using Core.QuestSystem.Configuration;
using Core.QuestSystem.QuestGivers;
using Core.QuestSystem.Data;

namespace Core.QuestSystem
{
	public class QuestTracker : MonoBehaviour
	{
		#region injects

		[Inject]
		DiContainer _container;

		[Inject]
		QuestGameManager _gameManager;

		[Inject]
		EventAggregator _eventAggregator;

		[Inject]
		EventAggregatorSignal _eventSignal;

		[Inject]
		QuestDataController _dataController;

		[Inject]
		QuestBuilder _builder;
		#endregion

		/// <summary>
		/// Maps a trigger event name to every giver that has that trigger; a giver with several
		/// triggers appears under each of its keys.
		/// </summary>
		private Dictionary<string, List<IQuestGiver>> _trackedQuestGivers = new Dictionary<string, List<IQuestGiver>>();

		private List<QuestUnit> _quests = new List<QuestUnit>();
		private List<IQuestGiver> _givers = new List<IQuestGiver>();

		private HashSet<int> _completedQuests = new HashSet<int>();
		public IEnumerable<int> CompletedQuests { get { return _completedQuests; } }

		#region unity
		[Inject]
		void Construct()
		{
			_eventSignal.Listen(OnRecieveEvent);
			// Builds the lists now from whatever configuration is already loaded; the subscription
			// below repeats this on later loads.
			PrepareConfigData();
			_dataController.OnConfigsLoaded += PrepareConfigData;

			QuestGameManager.OnQuestRemoved += OnQuestRemoveHandler;
		}

		void OnDisable()
		{
			QuestGameManager.OnQuestRemoved -= OnQuestRemoveHandler;
			_eventSignal.Unlisten(OnRecieveEvent);
			_dataController.OnConfigsLoaded -= PrepareConfigData;
		}
		#endregion

		#region public
		public void AddQuestToComplete(int questID)
		{
			if (!_completedQuests.Contains(questID))
			{
				_completedQuests.Add(questID);
			}
		}

		public void AddQuestToComplete(QuestUnit quest)
		{
			AddQuestToComplete(quest.ID);
		}

		public QuestUnit GetQuest(int id)
		{
			// Returns the first quest with this ID, or null when none matches.
			return _quests.Find(q => q.ID == id);
		}

		public IQuestGiver GetGiver(int questID)
		{
			return _givers.Find(g => g.QuestID == questID);
		}

		public bool IsComplete(int id)
		{
			return _completedQuests.Contains(id);
		}

		public bool IsComplete(QuestUnit quest)
		{
			return _completedQuests.Contains(quest.ID);
		}
		#endregion

		#region private
		private void OnRecieveEvent(string eventName)
		{
			List<IQuestGiver> givers = null;

			// Event names with no tracked giver are ignored.
			if (_trackedQuestGivers.TryGetValue(eventName, out givers))
			{
				for (int i = 0; i < givers.Count; i++)
				{
					givers[i].CheckTriggers();
				}
			}
		}

		private void OnQuestRemoveHandler(QuestUnit quest)
		{
			// Repeatable quests stay out of the completed set so they can be offered again.
			if (quest.IsRepeatable)
			{
				return;
			}

			AddQuestToComplete(quest);
		}

		private void PrepareConfigData()
		{
			QuestHelper.Log("QUEST TRACKER::ON CONFIGS LOADED");
			// The completed set is left alone here, so completion survives a config reload.
			_quests.Clear();
			_givers.Clear();
			_trackedQuestGivers.Clear();

			CreateQuests();
			CreateGivers();

			QuestHelper.Log("QUEST TRACKER::LOADED CNT:{0}", _quests.Count);
		}

		private void CreateQuests()
		{
			for (int i = 0; i < _dataController.Configuration.Count; i++)
			{
				var config = _dataController.Configuration[i];

				var quest = _builder.GetQuest(config);
				_quests.Add(quest);
			}
		}

		private void CreateGivers()
		{
			for (int i = 0; i < _dataController.QuestGivers.Count; i++)
			{
				var config = _dataController.QuestGivers[i];

				// The container builds the giver with the quest ID and trigger map as extra
				// constructor arguments and fills its injected fields.
				var giver = _container.Instantiate<AutoQuestGiver>(new object[] { config.QuestID, config.Triggers });

				foreach (var item in config.Triggers)
				{
					// A key seen for the first time gets a new list; two givers triggered by the
					// same event end up in one list of two.
					if (_trackedQuestGivers.ContainsKey(item.Key))
					{
						_trackedQuestGivers[item.Key].Add(giver);
					}
					else 
					{
						_trackedQuestGivers.Add(item.Key, new List<IQuestGiver>());
						_trackedQuestGivers[item.Key].Add(giver);
					}
				}

				_givers.Add(giver);
			}
		}
		#endregion
	}
}
