/*
 * Editor helpers for the quest system, run from the component's context menu in the Unity
 * inspector. Two build sample quest and quest-giver configs and log them as indented JSON. Others
 * fire test events through the injected signals, load a test scene additively, or apply rewards
 * for completed active quests. The Zenject-injected fields must be filled before the signal and
 * reward items are used.
 */
namespace Core.QuestSystem
{
	#region Namespace
	using System.Collections.Generic;
	using Zenject;
	using Core.QuestSystem.Configuration;
	using Core.QuestSystem.Rewards;
	using Newtonsoft.Json;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	#endregion
	public class QUEST_UTIL : MonoBehaviour
	{
		[Inject]
		private EventAggregatorSignal _signal;
		[Inject]
		private PlayerSignal _playerSignal;

		[Inject]
		private QuestGameManager _qGameManager;

		[ContextMenu("load scene add")]
		private void LoadSc()
		{
			// Additive mode keeps the scenes already loaded and adds "questTest" alongside them.
			SceneManager.LoadScene("questTest", LoadSceneMode.Additive);
		}

		[ContextMenu("Generate quest config")]
		public void GenerateQuestConfig()
		{
			var qc = new QuestConfig();
			var reward = new CoinsReward(10);
			var reward1 = new ExpReward(10);
			var cond = new QuestCondition();
			qc.IsRepeatable = false;
			qc.Rewards = new List<RewardItem>();
			qc.Rewards.Add(reward);
			qc.Rewards.Add(reward1);
			// The count is stored as the string "3", because AdditionalData holds only string
			// values.
			cond.AdditionalData = new Dictionary<string, string>() {{"Count", "3"}};
			cond.ObjectIDs = new List<int>() {13};
			cond.QuestAction = ActionType.Eat;
			qc.Conditions = new List<QuestCondition>() {cond};

			// StringEnumConverter writes ActionType.Eat as the name "Eat" rather than a number.
			// TypeNameHandling.None writes no $type field, so the two rewards appear without their
			// concrete class names.
			var settings = new JsonSerializerSettings
			{
				Converters = new List<JsonConverter>
				{
					new Newtonsoft.Json.Converters.StringEnumConverter()
				},
				TypeNameHandling = TypeNameHandling.None
			};
			// Wrapping the config in a list makes the logged JSON an array.
			var res = new List<QuestConfig> {qc};
			Debug.Log(JsonConvert.SerializeObject(res, Formatting.Indented, settings));
		}
		
		[ContextMenu("Generate quest givers config")]
		public void GenerateQuestGivers()
		{
			var giversList = new List<QuestGiverConfig>();
			var giver = new QuestGiverConfig
			{
				QuestID = 0,
				Triggers = new Dictionary<string, bool>{
					{"newTrigger", true}
				}
			};
			giversList.Add(giver);
			
			var settings = new JsonSerializerSettings
			{
				Converters = new List<JsonConverter>
				{
					new Newtonsoft.Json.Converters.StringEnumConverter()
				},
				TypeNameHandling = TypeNameHandling.None
			};
			Debug.Log(JsonConvert.SerializeObject(giversList, Formatting.Indented, settings));
		}

		[ContextMenu("push test event")]
		private void PushGetLevelEvent()
		{
			_signal.Fire("GetLevel3");
		}
		
		[ContextMenu("Push eat id:9 item event")]
		private void PushEatEvent()
		{
			_playerSignal.Fire("Eat", "9");
		}
		
		[ContextMenu("Push place id:34 item event")]
		private void PushPlaceEvent()
		{
			// The item id is sent as the string "34", the same form the eat event uses.
			_playerSignal.Fire("PlaceItem", (34).ToString());
		}

		[ContextMenu("apply rewards")]
		private void ApplyRewards()
		{
			// A next-quest reward adds to the active quests: go through a copy.
			foreach (var qUnit in new List<QuestUnit>(_qGameManager.ActiveQuests))
			{
				// Quests in any other state are skipped and get no reward.
				if (qUnit.State == QuestState.Complete)
				{
					_qGameManager.ApplyReward(qUnit);
				}
			}
		}

	}
}
