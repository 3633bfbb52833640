using System.Collections.Generic;
using Core.QuestSystem.Rewards;

namespace Core.QuestSystem.Configuration
{
	/// <summary>
	/// A quest as the shipped config (Resources/Quests/QuestConfig.json) describes it; rewards are
	/// read as plain RewardItems (type and value) and QuestBuilder turns them into real ones.
	/// </summary>
	public class QuestConfig
	{
		public int ID { get; set; }
		public List<QuestCondition> Conditions { get; set; } = new List<QuestCondition>();
		public bool IsRepeatable { get; set; }
		public List<RewardItem> Rewards { get; set; } = new List<RewardItem>();
		public Dictionary<string, string> AdditionalData { get; set; } = new Dictionary<string, string>();
		public Dictionary<string, string> LocalizationKeys { get; set; } = new Dictionary<string, string>();
	}
}
