/*
 * Turns player stat updates into player signals for quest triggers. Trigger keys containing
 * "Stats" are gathered from the loaded quest-giver configs. On each stats update, every key is
 * read as "StatName|threshold|bool" and checked against the matching stat. The handlers are
 * subscribed in OnEnable and removed in OnDisable.
 */
namespace Core.QuestSystem
{
	using System.Collections.Generic;
	using System;
	using Data;
	using GameEvents;
	using UnityEngine;
	using Zenject;

	public class QuestPlayerStatsChecker : MonoBehaviour
	{
		[Inject]
		private QuestDataController _dataController;

		[Inject]
		private PlayerSignal _playerSignal;
		
		private Dictionary<string, bool> _triggers = new Dictionary<string, bool>();
		private char[] _separator = { '|' };
		
		void OnEnable()
		{
			EventManager.Instance.OnUpdateStats += CheckStats;
			_dataController.OnConfigsLoaded += TakeTriggerConfigs;
		}

		void OnDisable()
		{
			EventManager.Instance.OnUpdateStats -= CheckStats;
			_dataController.OnConfigsLoaded -= TakeTriggerConfigs;
		}

		/// <summary>
		/// Zenject calls [Inject] methods after injection, so triggers are gathered right away and
		/// again on each OnConfigsLoaded.
		/// </summary>
		[Inject]
		private void TakeTriggerConfigs()
		{
			for (int i = 0; i < _dataController.QuestGivers.Count; i++)
			{
				var qGiver = _dataController.QuestGivers[i];
				foreach (var trigger in qGiver.Triggers)
				{
					// Only keys containing "Stats" are kept; a key two givers share is kept once.
					if (trigger.Key.Contains("Stats"))
					{
						_triggers[trigger.Key] = trigger.Value;
					}
				}
			}
		}

		private void CheckStats(float Madness, float Eat, float Health, float Water)
		{
			if (_triggers == null)
			{
				return;
			}
			foreach (var trigger in _triggers)
			{
				// Example: "StatsHealth|30|false" gives threshold 30 and false, so the signal
				// fires while Health*100 is below 30. Every key needs at least three parts.
				var strComponents = trigger.Key.Split(_separator);
				var compareParam = Convert.ToBoolean(strComponents[2]);
				// A key whose first part is none of these four names fires nothing.
				switch (strComponents[0])
				{
					case "StatsHealth":
						if (DoCheck(int.Parse(strComponents[1]), compareParam, Health))
						{
							// The signal fires on every stats update while the condition holds,
							// not only when the stat first crosses the threshold.
							_playerSignal.Fire(trigger.Key, String.Empty);
						}
						break;
					case "StatsMadness":
						
						if (DoCheck(int.Parse(strComponents[1]), compareParam, Madness))
						{
							_playerSignal.Fire(trigger.Key, String.Empty);
						}
						break;
					case "StatsEat":
						if (DoCheck(int.Parse(strComponents[1]), compareParam, Eat))
						{
							_playerSignal.Fire(trigger.Key, String.Empty);
						}
						break;
					case "StatsWater":
						if (DoCheck(int.Parse(strComponents[1]), compareParam, Water))
						{
							_playerSignal.Fire(trigger.Key, String.Empty);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Stats are scaled by 100 first. For example, Health 0.25 becomes 25, which passes
		/// threshold 20 when compare is true. The comparisons are strict, so a value equal to the
		/// threshold never passes.
		/// </summary>
		private bool DoCheck(float statValue, bool compare, float curStat)
		{
			if (compare)
			{
				return (curStat * 100) > statValue;
			}
			return (curStat * 100) < statValue;
		}
	}
}
