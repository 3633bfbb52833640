using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XmlSerial = GALMEZA.Patterns.Base.XmlSerial;
using GameItems;
using UnityEngine;

/// <summary>
/// The game's balance: items (SQLite item DB), resource sources, shop, animals and animal drops (XML).
/// Each XML file is read from where ContentManager saves it (persistentDataPath), else from the copy
/// shipped in StreamingAssets. Loads on first use and again when ContentManager has downloaded new files.
/// </summary>
public static class BalanceManager
{
    /// <summary>A source of items in the world (tree, rock, bush, animal, nest), keyed by its object name.</summary>
    public class Resource
    {
        public int Id;
        public string Name;
        public int HP;
        public int DropPeriod;
        public int DropsPerObj;
        public string Type;
        public float DamageReduce;
        public List<Drops> files = new List<Drops>();
    }

    /// <summary>One drop of a resource: Count of the named item, given with chance Rate (0..1).</summary>
    public class Drops
    {
        public string Item;
        public int Count;
        public float Rate;

        public static Item[] getItems(Drops[] files)
        {
            return files.Select(d => new Item { id = NameToId(d.Item), name = d.Item, count = d.Count, rate = d.Rate }).ToArray();
        }
    }

    /// <summary>A shop entry; HP is the price in coins, Type an ItemSource name ("Shop", "CapacityBonus").</summary>
    public class ShopResource
    {
        public int Id;
        public string Name;
        public string Type;
        public int AddType;
        public int HP;
        public int Count;
        public float PremiumReduce;
        public bool IsSinglePurchase;
        public string LocalizationKey;
        public List<ShopDrops> files = new List<ShopDrops>();
    }

    /// <summary>One item of a shop entry: Cnt of the named item, Discount in percent.</summary>
    public class ShopDrops
    {
        public string Item;
        public int Cnt;
        public int Discount;
    }

    // A row of the item DB's ItemDataDB table with every balance column.
    private class ItemRow
    {
        public int id { get; set; }
        public string _typeItem { get; set; }
        public string itemTypes { get; set; }
        public int equip { get; set; }
        public int SupplyType { get; set; }
        public int GetExp { get; set; }
        public float craftTime { get; set; }
        public int durability { get; set; }
        public float attackRange { get; set; }
        public float damageScores { get; set; }
        public float damageReduce { get; set; }
        public float bonusHp { get; set; }
        public float runSpeed { get; set; }
        public float eatScores { get; set; }
        public float waterScores { get; set; }
        public float healthScores { get; set; }
        public float MadnessRegen { get; set; }
    }

    public static List<ShopResource> ShopBalance;
    public static List<Resource> SourceBalance;
    public static List<AnimalDrops> animalDropValue;
    private static List<AnimalData_DB> _animals;
    private static Dictionary<int, ItemData> _items;
    private static Dictionary<string, int> _ids;

    static BalanceManager()
    {
        Load();
        ContentManager.OnBundlesLoaded += Load;
    }

    private static void Load()
    {
        ShopBalance = ReadBalance<List<ShopResource>>(ContentManager.shopSaveName);
        SourceBalance = ReadBalance<List<Resource>>(ContentManager.itemSourcesSaveName);
        _animals = ReadBalance<List<AnimalData_DB>>(ContentManager.animalsSaveName);
        animalDropValue = ReadBalance<List<AnimalDrops>>(ContentManager.animalDropSaveName);
        _items = null;
    }

    private static T ReadBalance<T>(string fileName) where T : class, new()
    {
        string path = Application.persistentDataPath + "/" + fileName;
        T result = File.Exists(path) ? XmlSerial.ReadXml<T>(path) : null;
        if (result != null)
            return result;

        // Android keeps StreamingAssets inside the apk, so the shipped copy is read through WWW.
        var www = new WWW(Application.streamingAssetsPath + "/" + fileName);
        while (!www.isDone) { }
        string text = www.error == null ? www.text : null;
        www.Dispose();
        if (string.IsNullOrEmpty(text))
        {
            Debug.LogError("Balance file not found: " + fileName);
            return null;
        }
        return XmlSerial.GetObjectFromXML<T>(text);
    }

    private static Dictionary<int, ItemData> Items
    {
        get
        {
            if (_items != null)
                return _items;

            var rows = InventoryDB.itemsDB._connection.Query<ItemRow>("select * from ItemDataDB");
            _items = new Dictionary<int, ItemData>();
            _ids = new Dictionary<string, int>();
            foreach (var row in rows)
            {
                _items[row.id] = new ItemData
                {
                    id = row.id,
                    _typeItem = row._typeItem,
                    itemType = row.itemTypes.Split(',').Select(t => (ItemTypes)Enum.Parse(typeof(ItemTypes), t.Trim())).ToArray(),
                    equip = (EquipReference)row.equip,
                    SupplyType = row.SupplyType,
                    GetExp = row.GetExp,
                    craftTime = row.craftTime,
                    durability = row.durability,
                    attackRange = row.attackRange,
                    damageScores = row.damageScores,
                    damageReduce = row.damageReduce,
                    bonusHp = row.bonusHp,
                    runSpeed = row.runSpeed,
                    eatScores = row.eatScores,
                    waterScores = row.waterScores,
                    healthScores = row.healthScores,
                    MadnessRegen = row.MadnessRegen
                };
                _ids[row._typeItem] = row.id;
            }
            return _items;
        }
    }

    /// <summary>The item's balance data, or null for an unknown id.</summary>
    public static ItemData GetItemData(int id)
    {
        ItemData data;
        return Items.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>The id of the named item, 0 when there is none.</summary>
    public static int NameToId(string name)
    {
        _ = Items;
        int id;
        return name != null && _ids.TryGetValue(name, out id) ? id : 0;
    }

    /// <summary>The item's name, empty for an unknown id.</summary>
    public static string IdToName(int id)
    {
        ItemData data;
        return Items.TryGetValue(id, out data) ? data._typeItem : string.Empty;
    }

    /// <summary>The resource source of that name, or null.</summary>
    public static Resource GetItemRes(string name)
    {
        return SourceBalance == null ? null : SourceBalance.FirstOrDefault(r => r.Name == name);
    }

    public static AnimalData_DB GetAnimalData(int id)
    {
        return _animals.FirstOrDefault(a => a.id == id);
    }

    public static List<AnimalData_DB> GetAllAnimals()
    {
        return _animals;
    }

    /// <summary>Balance data of the inventory's items of that type that have unlocked stock.</summary>
    public static IList<ItemData> GetInventoryItems(ItemTypes type)
    {
        return InventoryDB.inventoryDB.GetTableData()
            .Where(r => r.count - r.LockCount > 0)
            .Select(r => GetItemData(r.id))
            .Where(d => d != null && d.CompareItemType(type))
            .ToList();
    }

    /// <summary>The items of a shop entry; a purchase always gives them (rate 1).</summary>
    public static Item[] ToItems(List<ShopDrops> files)
    {
        return files.Select(f => new Item { id = NameToId(f.Item), name = f.Item, count = f.Cnt, rate = 1, discountPercent = f.Discount }).ToArray();
    }
}
