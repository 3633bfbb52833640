/*
 * Keeps the taming rod item and its durability in step with the player: maximum durability is
 * always one more than the player's level. A new game grants a full rod, and the tamed-animal
 * event adds or removes it from the inventory. A level-up raises both maximum and current
 * durability by the same gain. On save, durability goes into the rod's inventory record; on load
 * it is read back from that record.
 */
using System;
using GameEvents;
using UnityEngine;

public class TamingRod : GALMEZA.Patterns.Singleton<TamingRod>
{
    /// <summary>
    /// Item id used for the rod in the inventory, balance data and equip calls.
    /// </summary>
    public const int TAMING_ROD_ID = 125;

    GALMEZA.Reusable.RangedFloatValue _durability = new GALMEZA.Reusable.RangedFloatValue();

    public GALMEZA.Reusable.RangedFloatValue Durability
    {
        get
        {
            return _durability;
        }

        set
        {
            _durability = value;
        }
    }

    void Start()
    {
        // A new game gives the player the rod, filled.
        if (MySingleton.isNewGame)
        {
            AddTameRod();
        }
    }

    void OnEnable()
    {
        PlayerStats.onPlayerLevelUp += TameRodLevelUp;
        AI.SmartAI.OnChangeTamedAnimal += UpdateTamingRod;
        EventManager.Instance.OnUpdateLockItems += UpdateAfterRecovery;
        SaveController.onSaveID += SetTameRodSaveState;
        SaveController.onLoad += SetTameRodLoadState;
    }

    void OnDisable()
    {
        PlayerStats.onPlayerLevelUp -= TameRodLevelUp;
        AI.SmartAI.OnChangeTamedAnimal -= UpdateTamingRod;
        EventManager.Instance.OnUpdateLockItems -= UpdateAfterRecovery;
        SaveController.onSaveID -= SetTameRodSaveState;
        SaveController.onLoad -= SetTameRodLoadState;
    }

    public void UpdateAfterRecovery(int id, bool beganRecover) // Action<id, bool>
    {
        // Only the end of a recovery for this item resets the rod; the start of one and events for
        // other ids are ignored.
        if (id != TAMING_ROD_ID) return;
        if (beganRecover) return;

        SetTameRodDefaultState();
    }

    public void SetTameRodDefaultState()
    {
        // At level 4 the maximum is 5 and the rod is refilled to 5.
        Durability.MaxValue = 1 + PlayerStats.GetCurrentLevel();
        Durability.CurrentValue = Durability.MaxValue;
    }

    public void TameRodLevelUp()
    {
        int newMax = 1 + PlayerStats.GetCurrentLevel();
        // With a maximum of 5 and a new level of 5, the gap is 1, so current durability 3 becomes
        // 4. A level that gives a lower maximum leaves the rod unchanged.
        float dif = newMax - Durability.MaxValue;
        if (dif < 0) return;

        Durability.MaxValue = newMax;
        Durability.CurrentValue += dif;

        EquipSystem.Instance.UpdateEquipedWeapon(Durability.CurrentValue, Durability.MaxValue, TAMING_ROD_ID);
    }

    public void SetTameRodLoadState()
    {
        GameItems.InventoryDB_Record tamingRod = InventoryDB.inventoryDB.GetRecord(TAMING_ROD_ID);
        if (tamingRod != null)
        {
            Durability.MaxValue = 1 + PlayerStats.GetCurrentLevel();
            // The maximum is recomputed from the current level, while the current value comes from
            // the saved record.
            Durability.CurrentValue = tamingRod.durability;
            EquipSystem.Instance.UpdateEquipedWeapon(Durability.CurrentValue, Durability.MaxValue, TAMING_ROD_ID);
        }
    }

    /// <summary>
    /// The rod's record in the saved inventory keeps its durability for SetTameRodLoadState.
    /// </summary>
    void SetTameRodSaveState(int saveID)
    {
        if (InventoryDB.inventoryDB.GetRecord(TAMING_ROD_ID) != null)
            InventoryDB.inventoryDB.SetDurability(TAMING_ROD_ID, (int)Durability.CurrentValue);
    }

    public void SetTameRodDurability(float dur)
    {
        Durability.CurrentValue = dur;
    }

    public bool CheckTameRodInLockedItems(int id)
    {
        if (id != TAMING_ROD_ID) return false;

        // Returns true only for the rod while it is among the locked items, and raises the
        // broken-rod selection event in that case.
        if (GALMEZA.Patterns.Singleton<InventoryDB>.Instance.CheckInLockedItems(id))
        {
            EventManager.Instance.SelectBrokenTameRod();
            return true;
        }

        return false;
    }

    public void UpdateTamingRod(AI.SmartAI ai, bool removeRode)
    {
        // The event's flag decides direction: true takes the rod away, false grants a fresh full
        // one.
        if (removeRode)
        {
            RemoveTameRod();
        }
        else
        {
            AddTameRod();
        }
    }

    void AddTameRod()
    {
        InventoryDB.inventoryDB.AddItem(TAMING_ROD_ID, 1, GameItems.ItemSource.Null);
        SetTameRodDefaultState();
    }

    void RemoveTameRod()
    {
        var itemData = BalanceManager.GetItemData(TAMING_ROD_ID);

        // The rod is unequipped, and the weapon in hand is destroyed only if it is the rod, before
        // every copy leaves the inventory.
        EquipSystem.Instance.UnequipItem(itemData);

        if (PlayerAttack.instance.WeaponType == WeaponType.tameRod)
        {
            EquipSystem.Instance.DestroyWeapon();
        }


        InventoryDB.inventoryDB.RemoveItemFull(TAMING_ROD_ID);
    }
}
