/*
 * Shows a quest tip and turns on a new-info image when the static quest manager reports a quest
 * added, updated or completed. Handlers are attached in OnEnable and removed in OnDisable, so only
 * enabled instances react, and HideBtn turns the image off again.
 */
using UnityEngine;
using Core.QuestSystem;
using UnityEngine.UI;

namespace GameUI.Quest {

    public class QuestUINotification : MonoBehaviour {

        [SerializeField]
        private Image _newInfoImage;

        private void OnEnable() {
            QuestGameManager.OnQuestComplete += UpdateQuestInfo;
            QuestGameManager.OnQuestAdded += UpdateQuestInfo;
            QuestGameManager.OnQuestUpdate += UpdateQuestInfo;
        }

        /// <summary>
        /// Detaching keeps the static events from calling this object after it is disabled or
        /// destroyed.
        /// </summary>
        private void OnDisable() {
            QuestGameManager.OnQuestComplete -= UpdateQuestInfo;
            QuestGameManager.OnQuestAdded -= UpdateQuestInfo;
            QuestGameManager.OnQuestUpdate -= UpdateQuestInfo;
        }

        /// <summary>
        /// The tip text follows the quest's state, not which event fired. Any other state shows no
        /// tip but still enables the image.
        /// </summary>
        private void UpdateQuestInfo(QuestUnit quest) {
            switch (quest.State) {
                case QuestState.New:
                    TipsController.instance.SetTip(Localization.GetQuestNotification("New"));
                    break;
                case QuestState.InProgress:
                    TipsController.instance.SetTip(Localization.GetQuestNotification("Update"));
                    break;
                case QuestState.Complete:
                    TipsController.instance.SetTip(Localization.GetQuestNotification("Complete"));
                    break;
            }
            if(_newInfoImage != null) {
                _newInfoImage.enabled = true;
            }
        }

        public void HideBtn() {
            _newInfoImage.enabled = false;
        }
    }
}
