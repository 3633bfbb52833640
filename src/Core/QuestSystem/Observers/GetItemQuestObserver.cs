/*
 * Accumulates received quantities of the condition's listed items toward a Count target. Each
 * GetItem event with a listed ID and a positive count is stored in a field. UpdateQuestState then
 * adds it to the persisted total, clamps it to the target, writes progress and sets c_complete
 * when the target is met. The Count entry defaults to 0 when absent.
 */
using Core.QuestSystem.Configuration;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Core.QuestSystem.Observers
{
    public class GetItemQuestObserver : QuestAbstractObserver
    {
        private List<int> _objectID;
        private int _targetCount;
        /// <summary>
        /// Amount from the latest accepted event, cleared after it is added.
        /// </summary>
        private int _recievedCount;
        private InventorySignal _invSignal;

        [Inject]
        private void Construct(InventorySignal signal)
        {
            _invSignal = signal;
            _invSignal.Listen(OnInventoryHandler);
        }

        public override void SetObservableQuest(
            QuestUnit quest, QuestCondition condition
        )
        {
            base.SetObservableQuest(quest, condition);

            _objectID = condition.ObjectIDs;
            _targetCount = int.Parse(GetAdditionalValue("Count", "0"));

            SetInitialProgress();
        }

        protected override void SetInitialProgress()
        {
            base.SetInitialProgress();
            // Starts the displayed progress at 0 out of the target; the stored total is not read
            // here.
            WriteProgress($"{0}/{_targetCount}");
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

            var itemCountKey = $"o_getItem{_objectID}";

            var itemCountStr = GetAdditionalValue(itemCountKey, "0");
            var itemCount = int.Parse(itemCountStr);
            // Example: stored 8, received 5, target 10 gives 10, shown as 10/10 at 1.0, and the
            // surplus of 3 is dropped.
            itemCount = Mathf.Clamp(itemCount + _recievedCount, 0, _targetCount);
            _recievedCount = 0;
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
            string id,
            string count
        )
        {
            if (action != "GetItem")
            {
                return;
            }

            var itemID = int.Parse(id);

            if (!_objectID.Contains(itemID))
            {
                return;
            }

            var itemCount = int.Parse(count);

            // Zero and negative counts are ignored, so removals never lower the total here.
            if (itemCount <= 0)
            {
                return;
            }

            _recievedCount = itemCount;

            UpdateQuestState();
        }
    }
}
