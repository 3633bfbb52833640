/*
 * Marks a quest condition done when the player signal reports a "Sleep" action. Injection
 * subscribes the handler to PlayerSignal and OnDisable removes it; SetObservableQuest binds the
 * quest and condition, then writes 0/1 starting progress.
 */
using UnityEngine;
using Zenject;
using Core.QuestSystem.Configuration;

namespace Core.QuestSystem.Observers
{
	public class SleepQuestObserver : QuestAbstractObserver 
	{
		private PlayerSignal _playerSignal;

		[Inject]
		void Construct(PlayerSignal signal)
		{
			_playerSignal = signal;
			_playerSignal.Listen(OnPlayerActionHandler);
		}

		void OnDisable()
		{
			_playerSignal.Unlisten(OnPlayerActionHandler);
		}

		public override void SetObservableQuest (QuestUnit quest, QuestCondition condition)
		{
			base.SetObservableQuest (quest, condition);
			SetInitialProgress ();
		}

		protected override void UpdateQuestState()
		{
			//Если квест выполнен, то ничего не делать
			if (IsQuestCompleted () || IsConditionCompleted ())
				return;
			
			//Если какое-то действие пришло, значит все выполнено
			WriteProgress (string.Format ("{0}/{1}", 1, 1));
			WriteProgressPercent (1f);
			// The progress pair, the percent and the c_complete flag all land in the condition's
			// AdditionalData before UpdateProgress is called on the quest.
			WritePair ("c_complete", "1");
			QuestHelper.Log("Update quest observer for quest{0} my observer type:{1}", _observableQuest.ID, _observableCondition.QuestAction);

			_observableQuest.UpdateProgress ();
		}
			
		private void OnPlayerActionHandler(string action, string value)
		{
			//Сейчас следим(можем реализацию следить много чего) только по конкретному классу
			if (action != "Sleep")
			{
				return;	
			}
			// Any other action is ignored, and the signal's value argument plays no part for this
			// observer.
			UpdateQuestState ();
		}
	}
}
