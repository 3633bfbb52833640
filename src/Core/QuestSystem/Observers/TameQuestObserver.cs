using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Core.QuestSystem.Configuration;

namespace Core.QuestSystem.Observers
{
	public class TameQuestObserver : QuestAbstractObserver 
	{
		private List<int> _beastTargetID;
		private PlayerSignal _playerSignal;

		[Inject]
		void Construct(PlayerSignal signal)
		{
			_playerSignal = signal;
			_playerSignal.Listen(OnPlayerSignalRecieved);
		}

		void OnDisable()
		{
			_playerSignal.Unlisten(OnPlayerSignalRecieved);
		}

		public override void SetObservableQuest (QuestUnit quest, QuestCondition condition)
		{
			base.SetObservableQuest (quest, condition);
			_beastTargetID = condition.ObjectIDs;
			SetInitialProgress ();
		}

		protected override void UpdateQuestState()
		{
			//Если квест выполнен, то ничего не делать
			if (IsQuestCompleted () || IsConditionCompleted())
				return;
			
			//Если животное приручено и совпадает id - все выполнено
			WriteProgress (string.Format ("{0}/{1}", 1, 1));
			WriteProgressPercent (1f);
			WritePair ("c_complete", "1");
			QuestHelper.Log("Update quest observer for quest{0} my observer type:{1}", _observableQuest.ID, _observableCondition.QuestAction);

			_observableQuest.UpdateProgress ();
		}
			
		private void OnPlayerSignalRecieved(string action, string value)
		{
			//Сейчас следим(можем реализацию следить много чего) только по конкретному классу
			if (action != "Tame")
			{
				return;	
			}

			//Проверяем, что приручили нужное животное
			if(_beastTargetID.Contains(int.Parse(value)) == false)
			{
				return;	
			}

			UpdateQuestState ();
		}
	}
}
