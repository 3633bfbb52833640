/*
 * Editor context-menu actions that drive quests through their conditions by hand. Each action
 * takes a quest or giver from the tracker by the serialized _questID. PushConditionEvent then
 * fires the same signals that gameplay would, so normal condition tracking reacts to them. Check
 * runs a whole sequence, completing whichever quest is first in the active list until none remain
 * or an iteration cap is hit.
 */
using UnityEngine;
using Core.QuestSystem.Configuration;
using Core.QuestSystem.QuestGivers;
using Core.QuestSystem.Rewards;
using Zenject;
using GameItems;

namespace Core.QuestSystem.Tests
{
	public class QuestTester : MonoBehaviour
	{
		#region injects
		[SerializeField]
		private int _questID;

		[Inject]
		QuestGameManager _qGameManager;

		[Inject]
		QuestTracker _questTracker;

		[Inject]
		EventAggregator _eventAggr;

		[Inject]
		PlayerSignal _playerSignal;

		[Inject]
		CraftSignal _craftSignal;

		[Inject]
		InventorySignal _invSignal;

		[Inject]
		AttackSignal _attackSignal;
		#endregion

		[UnityEngine.ContextMenu("Check giver fail")]
		private void CheckGiverFail()
		{
			// Requires _questID to belong to an AutoQuestGiver; only triggers whose value is false
			// are reported.
			var giver = _questTracker.GetGiver(_questID) as AutoQuestGiver;

			foreach (var item in giver.Triggers)
			{
				if (!item.Value)
				{
					_eventAggr.ReportEvent(item.Key);
				}
			}

			QuestHelper.Log("Failed giver state checked");
		}
		[UnityEngine.ContextMenu("Check giver success")]
		private void CheckGiver()
		{
			var giver = _questTracker.GetGiver(_questID) as AutoQuestGiver;

			foreach (var item in giver.Triggers)
			{
				// Only triggers whose value is true are reported here, the opposite set from
				// CheckGiverFail.
				if (!item.Value)
				{
					continue;
				}

				_eventAggr.ReportEvent(item.Key);
			}

			// A completed quest is not run again, even though its triggers were just reported.
			if (_questTracker.IsComplete(giver.QuestID))
			{
				QuestHelper.Log("can't add quest because it's already complete");
				return;
			}

			QuestHelper.Log("success giver state checked");
			Check(giver.QuestID);
		}

		[UnityEngine.ContextMenu("Check quest")]
		private void Check()
		{
			Check(_questID);
		}

		[UnityEngine.ContextMenu("Put quest to active and complete it")]
		private void PutQuestAndCompleteIt()
		{
			var quest = _questTracker.GetQuest(_questID);
			// Activates the quest and fires every condition event at once, without applying
			// rewards or removing it.
			_qGameManager.AddQuest(quest);

			foreach (var condition in quest.Conditions)
			{
				PushConditionEvent(quest, condition);
			}
		}

		[UnityEngine.ContextMenu("Complete active quests")]
		private void CompleteActiveQuests()
		{
			foreach (var quest in _qGameManager.ActiveQuests)
			{
				foreach (var condition in quest.Conditions)
				{
					PushConditionEvent(quest, condition);
				}
			}
		}

		private void Check(int questID)
		{
			var quest = _questTracker.GetQuest(questID);
			_qGameManager.AddQuest(quest);


			// Caps the loop at 30 quests, so it ends even if quests keep becoming active.
			int iterationCount = 30;

			while (_qGameManager.ActiveQuests.Count > 0)
			{
				// Always takes the first active quest; the RemoveQuest call below is what lets the
				// loop move on.
				quest = _qGameManager.ActiveQuests[0];
				foreach (var condition in quest.Conditions)
				{
					PushConditionEvent(quest, condition);
				}

				_qGameManager.ApplyReward(quest);

				QuestHelper.Log("COMPLETE QUEST id:{0}", quest.ID);
				_qGameManager.RemoveQuest(quest);

				iterationCount--;
				if (iterationCount <= 0)
				{
					break;
				}
			}

			QuestHelper.Log("test complete");
		}

		/// <summary>
		/// Turns one condition into the signals that would satisfy it. AdditionalData must hold the
		/// keys each case reads (Count, Category, Level, Name). Action types not listed fire
		/// nothing.
		/// </summary>
		private void PushConditionEvent(QuestUnit quest, QuestCondition condition)
		{
			switch (condition.QuestAction)
			{
				case ActionType.Craft:
					if (condition.AdditionalData.ContainsKey("Category"))
					{
						// Category names an ItemTypes member; one random item of that type is
						// crafted, Count times, in a single signal.
						var category = (ItemTypes)System.Enum.Parse(typeof(ItemTypes), condition.AdditionalData["Category"]);
						var itemsList = InventoryDB.itemsDB.GetTable<ItemDataDB>().FindAll(i => i.itemType == (int)category);

						_craftSignal.Fire("CompleteCraft", itemsList.PeekRandomItem().id.ToString(), condition.AdditionalData["Count"]);
					}
					else
					{
						condition.ObjectIDs.ForEach(id => _craftSignal.Fire("CompleteCraft", id.ToString(), condition.AdditionalData["Count"]));
					}
					break;
				case ActionType.Place:
					// With Count 3 and IDs 5 and 7, this fires 5, 7, 5, 7, 5, 7.
					for (int i = 0; i < int.Parse(condition.AdditionalData["Count"]); i++)
					{
						condition.ObjectIDs.ForEach(id => _playerSignal.Fire("PlaceItem", id.ToString()));
					}
					break;
				case ActionType.Eat:
					for (int i = 0; i < int.Parse(condition.AdditionalData["Count"]); i++)
					{
						condition.ObjectIDs.ForEach(id => _playerSignal.Fire("Eat", id.ToString()));
					}
					break;
				case ActionType.Feed:
					_playerSignal.Fire("Feed", string.Empty);
					break;
				case ActionType.Sleep:
					_playerSignal.Fire("Sleep", string.Empty);
					break;
				case ActionType.HasWorkbench:
					// The workbench payload joins ID and level with a bar, e.g. 4|2.
					condition.ObjectIDs.ForEach(id => _craftSignal.Fire("AddWorkbench", id.ToString() + "|" + condition.AdditionalData["Level"], string.Empty));
					break;
				case ActionType.GetItem:
					condition.ObjectIDs.ForEach(id => _invSignal.Fire("GetItem", id.ToString(), condition.AdditionalData["Count"]));
					break;
				case ActionType.Equip:
					condition.ObjectIDs.ForEach(id => _invSignal.Fire("EquipItem", id.ToString(), string.Empty));
					break;
				case ActionType.Attack:
					// The first two object IDs become the two attack arguments, so the list needs
					// at least two entries.
					_attackSignal.Fire("Attack", condition.ObjectIDs[0].ToString(), condition.ObjectIDs[1].ToString());
					break;
				case ActionType.Tame:
					condition.ObjectIDs.ForEach(id => _playerSignal.Fire("Tame", id.ToString()));
					break;
				case ActionType.OpenMenu:
					_eventAggr.ReportEvent(ActionType.OpenMenu.ToString(), condition.AdditionalData["Name"]);
					break;
				case ActionType.HasItem:
					// Puts the items into the inventory before signalling, so an inventory check
					// also finds them.
					condition.ObjectIDs.ForEach(id => { InventoryDB.inventoryDB.AddItem(id, int.Parse(condition.AdditionalData["Count"]), ItemSource.Null); _invSignal.Fire("GetItem", id.ToString(), condition.AdditionalData["Count"]); });
					break;
				case ActionType.Harvest:
					// Harvest is simulated with the same GetItem signal that GetItem conditions
					// use.
					condition.ObjectIDs.ForEach(id => _invSignal.Fire("GetItem", id.ToString(), condition.AdditionalData["Count"]));
					break;
			}
		}
	}
}
