using System.Collections.Generic;

namespace Core.QuestSystem.Configuration
{
	/// <summary>
	/// Offers QuestID when every trigger event's existence equals its flag
	/// (Resources/Quests/QuestGivers.json).
	/// </summary>
	public class QuestGiverConfig
	{
		public int QuestID { get; set; }
		public Dictionary<string, bool> Triggers { get; set; } = new Dictionary<string, bool>();
	}
}
