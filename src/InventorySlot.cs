/*
 * Shows one inventory stack in the grid. The five-argument InitializeSlot stores the lock flags
 * and stack key, then fills icon and count; a slot with no sprite for its item despawns itself.
 * Whether the item has a running recovery timer decides if the slot shows a timer or its count. On
 * activation, tapping opens the item description, or a context menu for slots tagged "fastSlot".
 */
using GameItems;
using UnityEngine;
using UnityEngine.UI;

public class InventorySlot : BaseSlot
{
    /// <summary>
    /// Shared by every inventory slot and passed to ChangeActive.
    /// </summary>
    public static BaseSlot lastInventory;
    public override void InitializeSlot(int id, int count, bool isLock, int stackKey, bool shouldBeLocked)
    {
        IsLock = isLock;
        StackKey = stackKey;
	    IsShouldBeLocked = shouldBeLocked;
        InitializeSlot(id, count);
    }

    int count;

    public override void InitializeSlot(int id, int count)
    {
        base.InitializeSlot(id, count);
        isEmpty = false;
        SetActiveCountText(true);
        this.count = count;
        if (countText != null)
            countText.text = count.ToString();

        image.color = Color.white;
        Sprite sprite = DB_Core.GetItemSprite(id);
        // An item with no sprite is not shown; the slot goes back to the pool.
        if (sprite == null)
        {
            SmartPool.Instance.Despawn(gameObject);
            return;
        }

        image.sprite = sprite;
        backGround.color = new Color(255, 255, 255, 255);

        // AddToLockedItems registers the item if its recovery time has not passed; a recovering
        // item is shown locked with a timer, and the count shows only when it is neither
        // recovering nor locked.
        bool isRecovery = InventoryDB.Instance.AddToLockedItems(id)!=null;
        SetLockState(isRecovery ||  IsLock);
        SetActiveTimerText(isRecovery);
        SetActiveCountText(!isRecovery && !IsLock);
        SetActiveLockImage(IsLock);

    }

    public override void SetActive()
    {
        if (isEmpty) return;
        // Empty slots and zero counts do nothing, and no analytics are sent for them.
        if (count <= 0) return;
        ChangeActive(ref lastInventory);
        MySingleton.Instance.Analytics.SendEvent("Interface", "Inventory Slot SetActive " + DB_Core.IdToName(items[0].id), "Slots", 1);
        // A taming rod still in the lock list stops here, after analytics, with no description or
        // menu.
        if (TamingRod.Instance.CheckTameRodInLockedItems(items[0].id)) return;
        if (IsLock)
        {
            TipsController.instance.SetTip("Unlock the inventory slots or transfer excess items to the chest");
        }
        if (gameObject.CompareTag("fastSlot") == false)
        {
            ItemDescription.Instance.SetDescription(BalanceManager.GetItemData(items[0].id).itemType, items[0].id, this, false, !IsLock);
        }
        else
        {
            GameItems.ContextMenu.Instance.SetActive(transform, BalanceManager.GetItemData(items[0].id).itemType, items[0].id);
        }
    }

    [SerializeField]
    Image _lockImage;
     public void SetActiveLockImage(bool state)
    {
        if (_lockImage!=null)
        {
            _lockImage.gameObject.SetActive(state);
        }
    }
}
