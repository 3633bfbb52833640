namespace Core.QuestSystem
{
	/// <summary>
	/// What a quest condition watches (written by name in the config). Timer, Unlock and Use have
	/// their own observers, which do not count anything yet.
	/// </summary>
	public enum ActionType
	{
		Craft,
		Place,
		Eat,
		Feed,
		Sleep,
		HasWorkbench,
		GetItem,
		Equip,
		Attack,
		Tame,
		OpenMenu,
		HasItem,
		Harvest,
		Timer,
		Unlock,
		Use
	}
}
