using System;
using Core.QuestSystem.Configuration;
using UnityEngine;
using Zenject;

namespace Core.QuestSystem.Observers
{
	/// <summary>
	/// Makes the observer of a quest condition on a new GameObject, injects it (its signal) and
	/// hands it the quest and the condition.
	/// </summary>
	public class ObserverFactory
	{
		private readonly DiContainer _container;

		public ObserverFactory(DiContainer container)
		{
			_container = container;
		}

		public QuestAbstractObserver GetObserver(QuestCondition condition, QuestUnit quest, string goName)
		{
			var observer = (QuestAbstractObserver)new GameObject(goName).AddComponent(GetObserverType(condition.QuestAction));
			_container.Inject(observer);
			observer.SetObservableQuest(quest, condition);
			return observer;
		}

		private static Type GetObserverType(ActionType action)
		{
			switch (action)
			{
				case ActionType.Craft:
					return typeof(CraftQuestObserver);
				case ActionType.Equip:
					return typeof(EquipQuestObserver);
				// Harvesting gives items: the same "GetItem" signal counts it.
				case ActionType.GetItem:
				case ActionType.Harvest:
					return typeof(GetItemQuestObserver);
				case ActionType.HasItem:
					return typeof(HasItemQuestObserver);
				case ActionType.Sleep:
					return typeof(SleepQuestObserver);
				case ActionType.Tame:
					return typeof(TameQuestObserver);
				case ActionType.Timer:
					return typeof(TimerQuestObserver);
				case ActionType.Unlock:
					return typeof(UnlockQuestObserver);
				// No observer counts the other actions (eat, feed, place, attack…) yet.
				default:
					return typeof(UseQuestObserver);
			}
		}
	}
}
