using System;
using SQLite4Unity3d;

namespace GameItems
{
    /// <summary>
    /// Balance data of one item (BalanceManager.GetItemData); id and count alone also carry a
    /// fast-slot entry.
    /// </summary>
    [Serializable]
    public class ItemData
    {
        public int id;
        public int count;
        public string _typeItem;
        public ItemTypes[] itemType;
        public EquipReference equip;
        public int SupplyType;
        public int GetExp;
        public float craftTime;
        public int durability;
        public float attackRange;
        public float damageScores;
        public float damageReduce;
        public float bonusHp;
        public float runSpeed;
        public float eatScores;
        public float waterScores;
        public float healthScores;
        public float MadnessRegen;

        public bool CompareItemType(ItemTypes type)
        {
            return itemType != null && Array.IndexOf(itemType, type) >= 0;
        }
    }

    /// <summary>
    /// A row of the shipped item DB: id, name and main category ((int)ItemTypes).
    /// </summary>
    public class ItemDataDB
    {
        [PrimaryKey]
        public int id { get; set; }
        public int itemType { get; set; }
        public string _typeItem { get; set; }
    }
}
