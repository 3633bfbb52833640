/*
 * Counts crafted items toward a target for one quest condition, matching crafts either by listed
 * item ID or by the first type in the item's data. Zenject injects the craft signal and this
 * observer subscribes to it; SetObservableQuest must run before events arrive, since it fills in
 * the targets and the count. Each matching CompleteCraft event stores its count in a field and
 * calls UpdateQuestState, which adds it to the persisted total, clamps it, writes progress and
 * marks the condition complete once the target is reached.
 */
using Core.QuestSystem.Configuration;
using GameItems;
using System.Collections.Generic;
using System;
using UnityEngine;
using Zenject;

namespace Core.QuestSystem.Observers
{
    /// <summary>
    /// Tracks crafts toward a count, either of the listed item IDs or of one item category.
    /// Progress of all of them is kept under one "o_craft" key.
    /// </summary>
    public class CraftQuestObserver : QuestAbstractObserver
    {
        /// <summary>
        /// Chooses the filter used in OnCraftHandler; Item is the default value, so a condition
        /// with object IDs never has to set it explicitly.
        /// </summary>
        private enum TrackState
        {
            Item,
            Category
        }

        private CraftSignal _craftSignal;

        private List<int> _targetObjectID;
        private int _craftTargetCount;
        /// <summary>
        /// Pending amount from the latest craft event; UpdateQuestState consumes it and resets it
        /// to zero.
        /// </summary>
        private int _craftedCount;
        private ItemTypes _targetCategory;
        private int _currentObjID;
        private TrackState _trackState;

        [Inject]
        private void Construct(CraftSignal signal)
        {
            _craftSignal = signal;
            _craftSignal.Listen(OnCraftHandler);
        }

        private void OnDisable()
        {
            _craftSignal.Unlisten(OnCraftHandler);
        }

        public override void SetObservableQuest(
            QuestUnit quest,
            QuestCondition condition
        )
        {
            base.SetObservableQuest(quest, condition);
            if (!condition.ObjectIDs.IsNullOrEmpty())
            {
                _targetObjectID = condition.ObjectIDs;
            }
            else
            {
                _trackState = TrackState.Category;
                // Without a Category entry the name "None" is parsed, and Enum.Parse throws if the
                // text matches no ItemTypes member.
                var str = GetAdditionalValue("Category", "None");
                _targetCategory = (ItemTypes)Enum.Parse(typeof(ItemTypes), str);
            }

            // Count is read straight from AdditionalData with no default, unlike the category
            // lookup.
            _craftTargetCount = int.Parse(condition.AdditionalData["Count"]);

            SetInitialProgress();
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

            var itemCountKey = "o_craft";

            var itemCountStr = GetAdditionalValue(itemCountKey, "0");
            var itemCount = int.Parse(itemCountStr);
            // Example: stored 3, pending 4, target 5 gives 5, so progress shows 5/5 at 1.0 and
            // c_complete is written; a negative pending count cannot take the total below 0.
            itemCount = Mathf.Clamp(itemCount + _craftedCount, 0, _craftTargetCount);
            // Reset so that a later call without a new craft adds nothing.
            _craftedCount = 0;
            WritePair(itemCountKey, itemCount.ToString());
            WriteProgress($"{itemCount}/{_craftTargetCount}");
            WriteProgressPercent(itemCount / (float)_craftTargetCount);

            if (itemCount >= _craftTargetCount)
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

        protected override void SetInitialProgress()
        {
            base.SetInitialProgress();
            WriteProgress($"{0}/{_craftTargetCount}");
        }

        private void OnCraftHandler(
            string action,
            string id,
            string count
        )
        {
            if (action != "CompleteCraft")
            {
                return;
            }

            var objectID = int.Parse(id);

            switch (_trackState)
            {
                case TrackState.Item:
                    if (!_targetObjectID.Contains(objectID))
                    {
                        return;
                    }

                    break;
                case TrackState.Category:
                    var itemData = BalanceManager.GetItemData(objectID);
                    // Only the first entry of the item's type list is compared.
                    if (itemData.itemType[0] != _targetCategory)
                        return;
                    break;
            }

            _currentObjID = objectID;

            _craftedCount = int.Parse(count);

            UpdateQuestState();
        }
    }
}
