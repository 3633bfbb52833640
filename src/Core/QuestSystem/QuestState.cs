/*
 * Names the four states of a quest, from New to RewardApplied.
 */
namespace Core.QuestSystem
{
	public enum QuestState
	{
		New,
		InProgress,
		Complete,
		RewardApplied
	}
}
