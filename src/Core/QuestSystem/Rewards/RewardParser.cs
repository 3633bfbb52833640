/*
 * Turns a reward type string and a raw value into a RewardItem built by the Zenject container, so
 * each reward gets its dependencies injected. Coins, Exp and Quest convert the value to int first;
 * Item passes it unchanged.
 */
using System;
using UnityEngine;
using Zenject;

namespace Core.QuestSystem.Rewards
{
	public class RewardParser
	{
		DiContainer _container;

		public RewardParser(DiContainer container)
		{
			_container = container;
		}

		/// <summary>
		/// An unknown type is logged as an error and null is returned.
		/// </summary>
		public RewardItem GetReward(string rewardType, object value)
		{
			switch (rewardType) 
			{
				case "Coins":

					return GetCoinsReward(value);

				case "Exp":

					return GetExpReward (value);

				case "Item":

					return GetItemReward (value);

				case "Quest":

					return GetQuestReward (value);

				default:

					Debug.LogErrorFormat ("Incorrect reward type {0}!", rewardType);
					break;
			}

			return null;
		}

		private RewardItem GetCoinsReward(object value)
		{
			// Convert.ToInt32 takes boxed numbers and numeric strings alike, e.g. a long 50 or the
			// string "50" both give int 50.
			int value_ = Convert.ToInt32 (value);
			CoinsReward reward = _container.Instantiate<CoinsReward> (new object[]{ value_ });
			return reward;
		}

		private RewardItem GetExpReward(object value)
		{
			int value_ = Convert.ToInt32 (value);
			ExpReward reward = _container.Instantiate<ExpReward> (new object[]{ value_ });
			return reward;
		}

		private RewardItem GetItemReward(object value)
		{
			ItemReward reward = _container.Instantiate<ItemReward> (new object[]{ value });
			return reward;
		}

		private RewardItem GetQuestReward(object value)
		{
			int value_ = Convert.ToInt32 (value);
			QuestReward reward = _container.Instantiate<QuestReward>(new object[]{ value_ });
			return reward;
		}
	}
}
