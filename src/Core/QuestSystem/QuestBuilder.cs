using Core.QuestSystem.Configuration;
using Core.QuestSystem.Rewards;
using Zenject;

namespace Core.QuestSystem
{
	/// <summary>
	/// Makes the quest of a config, with its rewards turned into the real ones (coins, experience,
	/// item, next quest) by RewardParser.
	/// </summary>
	public class QuestBuilder
	{
		private readonly RewardParser _rewardParser;

		public QuestBuilder(DiContainer container)
		{
			_rewardParser = new RewardParser(container);
		}

		public QuestUnit GetQuest(QuestConfig config)
		{
			var quest = new QuestUnit(config);
			quest.Rewards = config.Rewards.ConvertAll(r => _rewardParser.GetReward(r.RewardType, r.GetValue()));
			return quest;
		}
	}
}
