/*
 * Keeps the list of active quests, follows their state and raises static events about them. Awake
 * restores saved quests through QuestTracker unless the game is new, subscribes to each quest's
 * OnValuesUpdateUnit and spawns child observers, one per condition, for unfinished quests. When a
 * quest reports an update, every condition is checked and the quest is completed if all pass;
 * ClaimRewards later applies rewards and drops completed quests. Persistence happens in Save(int),
 * run on SaveController.onSaveID, writing the active list and the tracker's completed IDs as JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Core.QuestSystem.Observers;
using Core.QuestSystem.Configuration;
using Core.QuestSystem.Rewards;
using Newtonsoft.Json;
using Zenject;

namespace Core.QuestSystem
{
	public class QuestGameManager : MonoBehaviour
	{

		public static event Action OnValuesChanged;
		public static event Action<QuestUnit> OnQuestAdded; //Событие об добавлении квеста
		public static event Action<QuestUnit> OnQuestRemoved; //Событие об удалении квеста
		public static event Action<QuestUnit> OnQuestComplete; //Событие об окончании квеста
		public static event Action<QuestUnit> OnQuestUpdate; //Ивент, получения/изменения активных квестов

		[Inject]
		ObserverFactory _observerFactory;

		[Inject]
		QuestTracker _tracker;

		/// <summary>
		/// Keys in the save slot: the JSON list of active quests, and the JSON list of completed
		/// quest IDs that Load reads back as a List&lt;int&gt;.
		/// </summary>
		private const string ACTIVE_KEY = "QuestsActive";
		private const string COMPLETE_KEY = "QuestsComplete";

		// A saved quest: its config part with the conditions' progress, and its state.
		private class SavedQuest : QuestConfig
		{
			/// <summary>
			/// Stored next to the config fields so Load can restore each quest's state together
			/// with its conditions.
			/// </summary>
			public QuestState State;
		}

		private List<QuestUnit> _activeQuests = new List<QuestUnit> (); //активные квесты, находятся в игре
		public List<QuestUnit> ActiveQuests{ get{ return _activeQuests; } }

		void Awake()
		{
			Load ();
		}

		void OnEnable()
		{
			SaveController.onSaveID += Save;
		}

		void OnDisable()
		{
			SaveController.onSaveID -= Save;
		}

		//Добавление квеста
		public bool AddQuest(QuestUnit quest)
		{
			if (quest == null)
				return false;
			
			// Membership is tested with List.Contains, so an already active quest is rejected and
			// this path never adds a duplicate.
			if (QuestOnTrack (quest)) 
			{
				//Квест уже есть в списке активных 
				return false;
			}

			QuestHelper.Log ("Quest added!");
			_activeQuests.Add (quest);
			RaiseOnQuestAdded (quest);
			Save ();
			return true;
		}

		//Убрать квест из списка активных
		public bool RemoveQuest(QuestUnit quest)
		{
			if (quest == null || QuestOnTrack (quest) == false)
				return false;

			QuestHelper.Log ("Quest removed");
			_activeQuests.Remove (quest);
			RaiseOnQuestRemoved (quest);
			Save ();
			return true;
		}

		public bool CompleteQuest(QuestUnit quest)
		{
			if (quest == null || quest.State == QuestState.Complete || quest.State == QuestState.RewardApplied)
				return false;

			QuestHelper.Log ("quest completed!");

			quest.SetState (QuestState.Complete);
			RaiseOnQuestComplete (quest);
			Save ();
			return true;
		}

		//Применить награду
		public bool ApplyReward(QuestUnit quest)
		{
			// Only a quest in Complete state gets its rewards; afterwards it is RewardApplied, so
			// the same rewards are not applied a second time.
			if (quest == null || quest.State != QuestState.Complete || quest.State == QuestState.RewardApplied)
				return false;
		
			QuestHelper.Log ("Apply reward");
		
			foreach (RewardItem reward in quest.Rewards)
			{
				reward.ApplyReward ();
			}

			quest.SetState (QuestState.RewardApplied);
			Save ();
			return true;
		}

		// The player claims the completed quests when he opens them: rewards, then off the active quests.
		public void ClaimRewards()
		{
			// FindAll builds a separate list, which lets RemoveQuest change _activeQuests inside
			// this loop without breaking the enumeration.
			foreach (QuestUnit quest in _activeQuests.FindAll (q => q.State == QuestState.Complete))
			{
				ApplyReward (quest);
				RemoveQuest (quest);
			}
		}


		//Проверка, прогружен ли квест
		public bool QuestOnTrack(QuestUnit quest)
		{
			return _activeQuests.Contains (quest);
		}

		public QuestUnit GetQuest(int id)
		{
			QuestUnit quest = _activeQuests.Find(a => a.ID == id);

			if (quest != null)
				return quest;
			else
				Debug.Log ("unable to find quest!");

			return null;
		}

		private void CreateQuestObservers()
		{
			if (_activeQuests == null)
			{
				return;
			}
			
			foreach (QuestUnit unit in _activeQuests)
			{
				if (unit.State != QuestState.Complete && unit.State != QuestState.RewardApplied)
				{
					CreateQuestObserver (unit);	
				}
			}
		}

		private void CreateQuestObserver(QuestUnit quest)
		{
			
			for (int i = 0; i < quest.Conditions.Count;i ++)
			{
				QuestCondition condition = quest.Conditions [i];

				// The name joins quest ID, action and condition index, e.g. quest 7 at index 1
				// gives "!QuestObserver7" + action + "1"; it is used as a scene-wide key so the
				// same observer is not spawned twice.
				string gameObjectName = string.Format ("!QuestObserver{0}{1}{2}", quest.ID, condition.QuestAction.ToString (), i);

	 
				// If that object already exists the method returns, so the rest of this quest's
				// conditions get no observer in this call.
				if (GameObject.Find (gameObjectName) != null)
					return;
				
				QuestAbstractObserver observer  = _observerFactory.GetObserver(condition, quest, gameObjectName);
				
			    observer.transform.SetParent (transform);
			}
		}

		private void SubscribeToQuests()
		{
			if (_activeQuests == null)
				return;

			foreach (QuestUnit q in _activeQuests)
			{
				q.OnValuesUpdateUnit += OnQuestUpdatedHandler;
			}
		}

		private void UnsubscribeToQuests()
		{
			if (_activeQuests == null)
				return;

			foreach (QuestUnit q in _activeQuests)
			{
				q.OnValuesUpdateUnit -= OnQuestUpdatedHandler;
			}
		}

		private void RaiseOnValuesChanged()
		{
			if (OnValuesChanged != null)
				OnValuesChanged ();
		}

		private void RaiseOnQuestAdded(QuestUnit quest)
		{			
			// Unsubscribing first leaves each quest with a single handler once all active quests,
			// the new one included, are subscribed again.
			UnsubscribeToQuests ();
			SubscribeToQuests ();
			CreateQuestObservers ();

			if (OnQuestAdded != null)
				OnQuestAdded (quest);
		}


		private void RaiseOnQuestRemoved(QuestUnit quest)
		{
			
			UnsubscribeToQuests ();
			SubscribeToQuests ();

			if (OnQuestRemoved != null)
				OnQuestRemoved (quest);
		}

		private void RaiseOnQuestComplete(QuestUnit quest)
		{
			UnsubscribeToQuests ();
			SubscribeToQuests ();

			if (OnQuestComplete != null)
				OnQuestComplete (quest);
		}

		/// <summary>
		/// Unity calls this after a scene loads; observers are spawned again for active quests, and
		/// names already present are skipped.
		/// </summary>
		void OnLevelWasLoaded(int level)
		{
			CreateQuestObservers ();
		}

		void OnQuestUpdatedHandler(QuestUnit quest)
		{
			//Отмечаем текущий квест как обновленный
			Save ();

			// Если весь квест выполнен, то совершаем действия
			bool complete = true;
			for (int i = 0; i < quest.Conditions.Count; i++) 
			{
				// &= stays false once any condition fails; a quest with no conditions counts as
				// complete.
				complete &= quest.IsComplete(quest.Conditions[i]);
			}

			if (complete) 
			{
				CompleteQuest(quest);
			}

			if (OnQuestUpdate != null)
				OnQuestUpdate (quest);
		}

		private void Save()
		{
			// The quests go into the game's slot when it is saved: Save(int) on SaveController.onSaveID.
		}

		private void Save(int saveID)
		{
			SaveController.instance.WriteKey (ACTIVE_KEY, JsonConvert.SerializeObject (_activeQuests), saveID);
			SaveController.instance.WriteKey (COMPLETE_KEY, JsonConvert.SerializeObject (_tracker.CompletedQuests), saveID);
		}

		private void Load()
		{
			string active = MySingleton.isNewGame ? null : SaveController.GetKey<string> (ACTIVE_KEY, MySingleton.saveID);
			if (!string.IsNullOrEmpty (active))
			{
				// Completed IDs go into the tracker first; then each saved entry takes the
				// tracker's QuestUnit for its ID and overwrites its conditions and state.
				JsonConvert.DeserializeObject<List<int>> (SaveController.GetKey<string> (COMPLETE_KEY, MySingleton.saveID)).ForEach (_tracker.AddQuestToComplete);
				foreach (SavedQuest saved in JsonConvert.DeserializeObject<List<SavedQuest>> (active))
				{
					QuestUnit quest = _tracker.GetQuest (saved.ID);
					quest.Conditions = saved.Conditions;
					quest.SetState (saved.State);
					_activeQuests.Add (quest);
				}
			}

			// Runs whether or not anything loaded, so restored quests get their handlers and
			// observers; with nothing loaded these walk an empty list.
			SubscribeToQuests ();
			CreateQuestObservers ();
		}
	}
}
