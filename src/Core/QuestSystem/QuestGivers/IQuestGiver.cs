/*
 * Declares a quest giver: the quest's ID and a trigger check.
 */
namespace Core.QuestSystem.QuestGivers
{
	public interface IQuestGiver
	{
		int QuestID { get; }

		void CheckTriggers();
	}
}
