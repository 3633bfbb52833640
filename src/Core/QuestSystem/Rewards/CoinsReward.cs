/*
 * A reward that adds its integer value to the wallet's GOLD currency; its reward type and its
 * sprite name are both Coins.
 */
namespace Core.QuestSystem.Rewards
{
	public class CoinsReward : RewardItem
	{
		const string LOCALIZATION_KEY = "Rewards.Coins";
		const string SPRITE_NAME = "Coins";

		public CoinsReward(int value)
		{
			_value = value;
			RewardType = SPRITE_NAME;
		}

		public override string GetInfo()
		{
			return _value.ToString();
		}

		public override string GetSprite()
		{
			return SPRITE_NAME;
		}

		public override void ApplyReward()
		{
			base.ApplyReward();

			Wallet.AddCurrency("GOLD", (int)_value);
			IsRewardApplied = true;
		}
	}
}
