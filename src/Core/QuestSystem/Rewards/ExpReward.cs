/*
 * A reward that adds its integer value to the player's experience; its type is Exp, while its
 * sprite is named Experience.
 */
namespace Core.QuestSystem.Rewards
{
	public class ExpReward : RewardItem
	{
		const string LOCALIZATION_KEY = "Rewards.Exp";
		const string SPRITE_NAME = "Experience";

		public ExpReward(int value)
		{
			_value = value;
			RewardType = "Exp";
		}

		public override string GetSprite()
		{
			return SPRITE_NAME;
		}

		public override string GetInfo()
		{
			return _value.ToString();
		}

		public override void ApplyReward()
		{
			base.ApplyReward();

			PlayerStats.experience += (int)_value;

			IsRewardApplied = true;
		}
	}
}
