/*
 * A slot that shows an item's sprite and count, links itself to the item's lock entry, and opens
 * the item's context menu from SetActive.
 */
using GameItems;
using GALMEZA.Patterns;

public class FastUsageSlot : BaseSlot
{
    public FastUsageSlot()
    {
    }

    public override void InitializeSlot(int id, int count)
    {
        base.InitializeSlot(id, count);

        image.color = UnityEngine.Color.white;
        isEmpty = false;
        if (countText != null)
            countText.text = count.ToString();
        image.sprite = DB_Core.GetItemSprite(id);
        var lockItem = Singleton<InventoryDB>.Instance.GetLockItemByID(id);
        if (lockItem != null)
        {
            lockItem.CurrentInventoryFastSlot = this;
            SetLockState(true);
            SetActiveTimerText(true);
        }
    }

    public override void SetActive()
    {
        // Nothing opens while the taming rod reports this id among its locked items.
        if(Singleton<TamingRod>.Instance.CheckTameRodInLockedItems(items[0].id)) return;
        ContextMenu.Instance.SetActive(transform, BalanceManager.GetItemData(items[0].id).itemType, items[0].id);
    }
}
