/*
 * Tutorial UI helpers: which screen side a view position lies on, and which item ids have an
 * equippable type.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GameItems;

namespace HelperSystem.Utils
{
	public static class HelperUtils
	{
		private static readonly int HALF_SCREEN_WIDTH = Screen.width / 2;

		private static List<int> _itemsCanEquip = new List<int>
		{
			(int)ItemTypes.WeaponRange,
			(int)ItemTypes.Armor
		};

		public static int GetSide(Vector3 viewPosition)
		{
			// x above half the width gives -1, otherwise 1; at 1920 wide, x 1000 gives -1.
			return viewPosition.x > HALF_SCREEN_WIDTH ? -1 : 1;
		}

		public static List<int> GetCanEquipItemsID()
		{
			var ids = new List<int>();

			var items = InventoryDB.itemsDB.GetTable<GameItems.ItemDataDB>();

			if(!items.IsNullOrEmpty())
			{
				for (int i = 0; i < items.Count; i++) {
					if(_itemsCanEquip.Contains(items[i].itemType)) ids.Add(items[i].id);
				}
			}
	
			return ids;

		}
	}
}
