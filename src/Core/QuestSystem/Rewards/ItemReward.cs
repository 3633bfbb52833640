/*
 * A reward that gives a count of one inventory item, parsed from a string such as 12|3 into item
 * 12 with count 3; its info text shows only the count.
 */
using GameItems;
using UnityEngine;

namespace Core.QuestSystem.Rewards
{
	public class ItemReward : RewardItem
	{
		const string LOCALIZATION_KEY = "Rewards.Item";
		const string SEPARATOR = "|";

		private int _itemID;
		private int _itemCount;

		public ItemReward(string data)
		{
			_value = data;

			string[] split = data.Split(SEPARATOR[0]);
			_itemID = int.Parse(split[0]);
			_itemCount = int.Parse(split[1]);

			RewardType = "Item";
		}

		public override string GetInfo()
		{
			return _itemCount.ToString();
		}

		public override string GetSprite()
		{
			return DB_Core.GetItemSprite(_itemID).name;
		}

		public override void ApplyReward()
		{
			base.ApplyReward();

			InventoryDB.inventoryDB.AddItem(_itemID, _itemCount, ItemSource.Null);
			IsRewardApplied = true;
		}
	}
}
