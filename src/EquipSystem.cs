using System;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using GameItems;
using UnityEngine;
using Zenject;
using static GALMEZA.Patterns.Base;

/// <summary>
/// What the player wears and holds: one item per EquipReference slot. Equipped items stay in the
/// inventory; the held weapon's model sits under weaponPoint and sets up PlayerAttack, armour adds
/// its bonuses to PlayerStats. Wear is kept in the items' inventory records.
/// </summary>
public class EquipSystem : MonoBehaviour
{
    public const string EQUIP_KEY = "EQUIPED_ITEMS";

    private static EquipSystem _instance;

    public static EquipSystem Instance
    {
        get { return _instance ?? (_instance = FindObjectOfType<EquipSystem>()); }
    }

    /// <summary>
    /// Share of the held weapon's durability left, from 0 to 1.
    /// </summary>
    public static event Action<float> onWeaponDurabilityChanged;

    public Dictionary<EquipReference, int> equipedItems = new Dictionary<EquipReference, int>();

    /// <summary>
    /// The held weapon's model; null while nothing is held.
    /// </summary>
    public DB_Core db_item;

    public float equipedItemDurability;

    [SerializeField] private Transform _weaponPoint;

    [Inject] private InventorySignal _invSignal;

    [Serializable]
    public class EquipSaveData
    {
        public List<int> items = new List<int>();
        public int health;
    }

    void Awake()
    {
        _instance = this;
    }

    void OnEnable()
    {
        EventManager.Instance.onEquip += Equip;
        EventManager.Instance.onUnequip += UnequipItem;
        SaveController.onSaveID += OnSaveHandler;
        SaveController.onLoad += OnLoadHandler;
    }

    void OnDisable()
    {
        EventManager.Instance.onEquip -= Equip;
        EventManager.Instance.onUnequip -= UnequipItem;
        SaveController.onSaveID -= OnSaveHandler;
        SaveController.onLoad -= OnLoadHandler;
    }

    /// <summary>
    /// The player chose to equip an item (item panel or context menu).
    /// </summary>
    private void Equip(int id)
    {
        EquipItemFromSave(id);
        _invSignal.Fire("EquipItem", id.ToString(), string.Empty);
    }

    /// <summary>
    /// Puts the item into its slot, replacing what was there.
    /// </summary>
    public void EquipItemFromSave(int id)
    {
        ItemData item = BalanceManager.GetItemData(id);
        EquipReference reference = GetReference(item);
        int oldId;
        if (equipedItems.TryGetValue(reference, out oldId))
        {
            if (oldId == id)
                return;
            UnequipItem(BalanceManager.GetItemData(oldId));
        }

        equipedItems[reference] = id;
        if (reference == EquipReference.Weapon)
            CreateWeapon(item);
        else if (reference == EquipReference.Armour)
            PlayerStats.instance.AddArmorBonuses(id);

        RefreshInterface();
    }

    public void UnequipItem(ItemData item)
    {
        List<EquipReference> references = equipedItems.Where(pair => pair.Value == item.id).Select(pair => pair.Key).ToList();
        foreach (EquipReference reference in references)
        {
            if (reference == EquipReference.Weapon)
            {
                DestroyWeapon();
                continue;
            }
            equipedItems.Remove(reference);
            if (reference == EquipReference.Armour)
                PlayerStats.instance.RemoveArmorBonuses(item.id);
        }

        if (references.Count > 0)
            RefreshInterface();
    }

    /// <summary>
    /// Removes the held weapon: its model goes and PlayerAttack is left unarmed.
    /// </summary>
    public void DestroyWeapon()
    {
        if (db_item != null)
            Destroy(db_item.gameObject);
        db_item = null;
        equipedItems.Remove(EquipReference.Weapon);
        equipedItemDurability = 0;

        PlayerAttack attack = PlayerAttack.instance;
        attack.WeaponType = WeaponType.Null;
        attack.damageType = DamageType.None;
        attack.addDamage = 0;

        if (onWeaponDurabilityChanged != null)
            onWeaponDurabilityChanged(0);
    }

    /// <summary>
    /// Owned and not locked copies of the item.
    /// </summary>
    public int GetEquipCount(ItemData item)
    {
        InventoryDB_Record record = InventoryDB.inventoryDB.GetRecord(item.id);
        return record == null ? 0 : record.count - record.LockCount;
    }

    /// <summary>
    /// Wears the held weapon by value. The taming rod keeps its durability in TamingRod and is
    /// locked for recovery when worn out; any other weapon breaks and one copy is lost.
    /// </summary>
    public void DisDurability(int value, WeaponType weaponType)
    {
        int id;
        if (!equipedItems.TryGetValue(EquipReference.Weapon, out id))
            return;

        if (weaponType == WeaponType.tameRod)
        {
            TamingRod.Instance.Durability.CurrentValue -= value;
            equipedItemDurability = TamingRod.Instance.Durability.CurrentValue;
        }
        else
        {
            equipedItemDurability -= value;
            StoreDurability(id, (int)equipedItemDurability);
        }

        if (onWeaponDurabilityChanged != null)
            onWeaponDurabilityChanged(equipedItemDurability / PlayerAttack.instance.durability);

        if (equipedItemDurability > 0)
            return;

        ItemData item = BalanceManager.GetItemData(id);
        if (weaponType == WeaponType.tameRod)
        {
            EventManager.Instance.RaiseOnEquipedItemBreak(id);
            InventoryDB.Instance.AddLockItem(InventoryDB.inventoryDB.GetRecord(id));
            UnequipItem(item);
        }
        else
        {
            Break(item);
        }
    }

    /// <summary>
    /// The player was hit: the worn armour loses 1 durability.
    /// </summary>
    public void DisDurability()
    {
        int id;
        if (!equipedItems.TryGetValue(EquipReference.Armour, out id))
            return;

        ItemData item = BalanceManager.GetItemData(id);
        int durability = ReadDurability(item) - 1;
        StoreDurability(id, durability);
        if (durability <= 0)
            Break(item);
    }

    /// <summary>
    /// TamingRod reports a new durability of the rod; shown if it is the held weapon.
    /// </summary>
    public void UpdateEquipedWeapon(float cur, float max, int id)
    {
        int heldId;
        if (!equipedItems.TryGetValue(EquipReference.Weapon, out heldId) || heldId != id)
            return;

        equipedItemDurability = cur;
        PlayerAttack.instance.durability = (int)max;
        if (onWeaponDurabilityChanged != null)
            onWeaponDurabilityChanged(cur / max);
    }

    private void CreateWeapon(ItemData item)
    {
        if (db_item != null)
            Destroy(db_item.gameObject);

        GameObject prefab = Resources.Load<GameObject>("Items/" + item._typeItem);
        GameObject model = prefab != null ? Instantiate(prefab) : new GameObject(item._typeItem);
        model.transform.SetParent(_weaponPoint, false);
        db_item = model.GetOrAddComponent<DB_Core>();
        db_item.items = new[] { new Item { id = item.id, count = 1 } };

        WeaponType weaponType = GetWeaponType(item);
        PlayerAttack attack = PlayerAttack.instance;
        attack.WeaponType = weaponType;
        attack.damageType = GetDamageType(weaponType);
        attack.addDamage = (int)item.damageScores;
        attack.attackRange = item.attackRange;

        if (weaponType == WeaponType.tameRod)
        {
            attack.durability = (int)TamingRod.Instance.Durability.MaxValue;
            equipedItemDurability = TamingRod.Instance.Durability.CurrentValue;
        }
        else
        {
            attack.durability = item.durability;
            equipedItemDurability = ReadDurability(item);
            StoreDurability(item.id, (int)equipedItemDurability);
        }

        if (Interface_AttackButton.instance != null)
            Interface_AttackButton.instance.SetInfo(equipedItemDurability / attack.durability, DB_Core.GetItemSprite(item.id));
    }

    /// <summary>
    /// A worn-out item is unequipped and one copy leaves the inventory; the next copy starts new.
    /// </summary>
    private void Break(ItemData item)
    {
        EventManager.Instance.RaiseOnEquipedItemBreak(item.id);
        UnequipItem(item);
        StoreDurability(item.id, 0);
        InventoryDB_Record record = InventoryDB.inventoryDB.GetRecord(item.id);
        if (record != null && record.count > 0)
            InventoryDB.inventoryDB.RemoveItem(item.id, 1);
    }

    /// <summary>
    /// The durability kept in the inventory record; 0 there means an unused item.
    /// </summary>
    private static int ReadDurability(ItemData item)
    {
        InventoryDB_Record record = InventoryDB.inventoryDB.GetRecord(item.id);
        return record != null && record.durability > 0 ? record.durability : item.durability;
    }

    /// <summary>
    /// Items given without an inventory record (the tutorial axe) keep no wear.
    /// </summary>
    private static void StoreDurability(int id, int durability)
    {
        if (InventoryDB.inventoryDB.GetRecord(id) != null)
            InventoryDB.inventoryDB.SetDurability(id, durability);
    }

    private static EquipReference GetReference(ItemData item)
    {
        if (item.equip != EquipReference.None)
            return item.equip;
        return item.CompareItemType(ItemTypes.Supply) ? EquipReference.Supply : EquipReference.Weapon;
    }

    /// <summary>
    /// Found from the item's name: "MakeshiftStonePickaxe" is a Pickaxe, "CaneFishingRod" Fishing.
    /// </summary>
    private static WeaponType GetWeaponType(ItemData item)
    {
        if (item.id == TamingRod.TAMING_ROD_ID)
            return WeaponType.tameRod;
        foreach (WeaponType type in Enum.GetValues(typeof(WeaponType)))
        {
            if (type != WeaponType.Null && item._typeItem.Contains(type.ToString()))
                return type;
        }
        return WeaponType.Melee;
    }

    /// <summary>
    /// The source a weapon is made for takes its full damage and wears it half as fast.
    /// </summary>
    private static DamageType GetDamageType(WeaponType weaponType)
    {
        switch (weaponType)
        {
            case WeaponType.Axe:
                return DamageType.Tree;
            case WeaponType.Pickaxe:
                return DamageType.Rock;
            case WeaponType.Machete:
                return DamageType.Bush;
            case WeaponType.Fishing:
            case WeaponType.Bucket:
                return DamageType.None;
            default:
                return DamageType.Animal;
        }
    }

    private void RefreshInterface()
    {
        if (Interface_Equip.Instance != null)
            Interface_Equip.Instance.Refresh();
    }

    private void OnSaveHandler(int saveID)
    {
        var data = new EquipSaveData
        {
            items = equipedItems.Values.ToList(),
            health = (int)PlayerStats.instance.Health.CurrentValue
        };
        SaveController.instance.WriteKey(EQUIP_KEY, XmlSerial.GetXML(data), saveID);
    }

    /// <summary>
    /// Restores the slots, then the player's health under the maximum the armour gives.
    /// </summary>
    private void OnLoadHandler()
    {
        string str = SaveController.GetKey<string>(EQUIP_KEY, MySingleton.saveID);
        if (string.IsNullOrEmpty(str))
            return;

        EquipSaveData data = XmlSerial.GetObjectFromXML<EquipSaveData>(str);
        foreach (int id in data.items)
        {
            ItemData item = BalanceManager.GetItemData(id);
            EquipReference reference = GetReference(item);
            equipedItems[reference] = id;
            if (reference == EquipReference.Weapon)
                CreateWeapon(item);
        }
        PlayerStats.instance.SetHealthLevel(data.health);
        RefreshInterface();
    }
}
