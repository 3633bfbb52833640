/*
 * Marks a quest condition complete the first time an item from the condition's object IDs is
 * equipped. The inventory signal is subscribed on injection and released in OnDisable. An
 * EquipItem event for a listed ID calls UpdateQuestState, which writes full progress at once, so
 * there is no partial count.
 */
using Core.QuestSystem.Configuration;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Core.QuestSystem.Observers
{
    public class EquipQuestObserver : QuestAbstractObserver
    {
        private InventorySignal _invSignal;

        private List<int> _targetID;

        [Inject]
        private void Construct(InventorySignal signal)
        {
            _invSignal = signal;
            _invSignal.Listen(OnInventoryHandler);
        }

        public override void SetObservableQuest(
            QuestUnit quest,
            QuestCondition condition
        )
        {
            base.SetObservableQuest(quest, condition);
            _targetID = condition.ObjectIDs;

            SetInitialProgress();
        }

        private void OnDisable()
        {
            _invSignal.Unlisten(OnInventoryHandler);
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

            // Progress jumps straight to 1/1 and 100%; later equips return early because the
            // condition or quest is already complete.
            WriteProgress($"{1}/{1}");
            WriteProgressPercent(1f);
            WritePair("c_complete", "1");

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
            string value
        )
        {
            if (action != "EquipItem")
            {
                return;
            }

            // The event's id text is parsed as an integer and must appear in the target list.
            if (!_targetID.Contains(int.Parse(id)))
            {
                return;
            }

            UpdateQuestState();
        }
    }
}
