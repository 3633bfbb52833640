using UnityEngine.UI;
using UnityEngine;

using Core.QuestSystem.Configuration;

namespace Core.QuestSystem.Observers
{
	public abstract class QuestAbstractObserver : MonoBehaviour
	{
		protected QuestUnit _observableQuest; //Квест, за которым следит наблюдатель
		protected QuestCondition _observableCondition; //Условие, для которого создается наблюдатель

		public virtual void SetObservableQuest(QuestUnit quest ,QuestCondition condition)
		{
			_observableQuest = quest;
			_observableCondition = condition;
		}

		protected abstract void UpdateQuestState();

		protected virtual void SetInitialProgress()
		{
			//Это используется, когда создается наблюдатель. Каждое условие выполнения в квесте имеет
			//прогресс(простейший - 0/1), который можно перезаписать любыми данными, после чего в UpdateQuestProgress нужно
			//будет прочитать соответствующие данные с условия - _observableCondition. Это понадобится в UI, где
			//можно скастовать условие к QuestCollectionCondition и вытащить основные данные из класса(id, count)
			WriteProgress (string.Format ("{0}/{1}", 0, 1));
			WriteProgressPercent (0f);
		}	
			
		protected string GetAdditionalValue(string key, string defaultValue)
		{
			string value = defaultValue;

			if (_observableCondition.AdditionalData.TryGetValue(key, out value)) 
			{
				return value;
			} 
			else 
			{
				value = defaultValue;
				_observableCondition.AdditionalData.Add (key, value);

				return value;
			}
		}
			
		protected void WriteProgressPercent(float percentValue)
		{
			WritePair ("progress_percent", percentValue.ToString ());
		}

		protected void WriteProgress(string progress)
		{
			WritePair ("progress", progress);
		}

		protected void WritePair(string key, string value)
		{
			//Не изменяя данные наблюдателя, он будет создавать новый, а квест обнулится и 
			//наблюдатели спавнятся заново
			if (_observableCondition.AdditionalData.ContainsKey (key)) 
			{
				_observableCondition.AdditionalData [key] = value;
			} 
			else 
			{
				_observableCondition.AdditionalData.Add (key, value);
			}
		}

		protected bool IsQuestCompleted()
		{
			return _observableQuest.State == QuestState.Complete || _observableQuest.State == QuestState.RewardApplied;
		}

		//Если по какой-то причине проходит условие, которое не за слежением, то ничего не делать
		protected bool IsConditionCompleted()
		{
			return _observableQuest.IsComplete (_observableCondition);
		}
	}
}
