/*
 * A reward whose value is a quest ID. Applying it looks that quest up in the tracker and makes it
 * active. When no quest matches, it does nothing but still marks itself applied.
 */
using Zenject;

namespace Core.QuestSystem.Rewards
{
	/// <summary>
	/// reward to activate next quest on complete
	/// </summary>
	public class QuestReward : RewardItem
	{
		[Inject]
		QuestGameManager _gameManager;

		[Inject]
		QuestTracker _tracker;

		const string LOCALIZATION_KEY = "Rewards.Quest";
		public QuestReward(int value)
		{
			_value = value;
			RewardType = "Quest";
		}

		public override string GetInfo()
		{
			return null;
		}

		public override void ApplyReward()
		{
			base.ApplyReward();

			var quest = _tracker.GetQuest((int)_value);

			if (quest != null)
			{
				_gameManager.AddQuest(quest);
			}

			IsRewardApplied = true;
		}
	}
}
