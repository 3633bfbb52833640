using System.Collections.Generic;

namespace Core.QuestSystem.Configuration
{
	/// <summary>
	/// One condition of a quest: the action to watch, the item or beast IDs it counts and its
	/// settings ("Count", "Category"); its observer writes the progress keys into AdditionalData.
	/// </summary>
	public class QuestCondition
	{
		public ActionType QuestAction { get; set; }
		public List<int> ObjectIDs { get; set; } = new List<int>();
		public Dictionary<string, string> AdditionalData { get; set; } = new Dictionary<string, string>();
	}
}
