/*
 * Tracks whether the inventory currently holds at least Count items across the condition's listed
 * IDs. Instead of accumulating event amounts, UpdateQuestState sums the matching rows of the
 * inventory table each time, clamps the sum to the target and writes it as progress. It runs once
 * from SetObservableQuest, so items already held count straight away, and again on each GetItem
 * event for a listed ID.
 */
using Core.QuestSystem.Configuration;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Core.QuestSystem.Observers
{
    public class HasItemQuestObserver : QuestAbstractObserver
    {
        private List<int> _targetID;
        private int _targetCount;

        private InventorySignal _signal;

        [Inject]
        private void Construct(InventorySignal signal)
        {
            _signal = signal;
            _signal.Listen(OnInventoryHandler);
        }

        private void OnDisable()
        {
            _signal.Unlisten(OnInventoryHandler);
        }

        public override void SetObservableQuest(
            QuestUnit quest, QuestCondition condition
        )
        {
            base.SetObservableQuest(quest, condition);

            _targetCount =  int.Parse(GetAdditionalValue("Count", "0"));
            _targetID = condition.ObjectIDs;

            UpdateQuestState();
        }

        protected override void UpdateQuestState()
        {
            if (IsQuestCompleted())
            {
                return;
            }

            if (IsConditionCompleted())
            {
                return;
            }

            var itemCountKey = $"o_hasItem{_targetID}";

            var itemCountStr = GetAdditionalValue(itemCountKey, "0");
            var itemCount = int.Parse(itemCountStr);

            var invItemsCount = 0;

            // Rows with the same listed ID, or with different listed IDs, all add to one total.
            var invRows = InventoryDB.inventoryDB.GetTableData();
            foreach (var invRow in invRows)
            {
                if (_targetID.Contains(invRow.id))
                {
                    invItemsCount += invRow.count;
                }
            }

            // Example: listed IDs 5 and 7, a row of ID 5 with count 2 and one of ID 7 with count
            // 4, target 5: the sum 6 clamps to 5, showing 5/5 at 1.0 and setting c_complete.
            itemCount = Mathf.Clamp(invItemsCount, 0, _targetCount);
            
            WritePair(itemCountKey, itemCount.ToString());
            WriteProgress($"{itemCount}/{_targetCount}");
            WriteProgressPercent(itemCount / (float)_targetCount);

            if (itemCount >= _targetCount)
            {
                WritePair("c_complete", "1");
            }

            QuestHelper.Log(
                "Update quest observer for quest" +
                "{0} my observer type:{1}", _observableQuest.ID,
                _observableCondition.QuestAction
            );

            _observableQuest.UpdateProgress();
        }

        private void OnInventoryHandler(
            string action,
            string itemID,
            string count
        )
        {
            // Only GetItem triggers a recount, so items leaving the inventory do not lower the
            // shown progress until the next GetItem for a listed ID.
            if (action != "GetItem")
            {
                return;
            }

            if (!_targetID.Contains(int.Parse(itemID)))
            {
                return;
            }

            UpdateQuestState();
        }
    }
}
