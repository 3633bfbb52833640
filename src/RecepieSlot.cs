/*
 * Recipe ingredient slot that shows the required count next to the count the player has. It
 * colours itself as lacking when the inventory plus chest contents fall short, and opens the item
 * description when selected.
 */
using UnityEngine;
using UnityEngine.UI;
using GameItems;

public class RecepieSlot : BaseSlot
{
    public static BaseSlot lastCraft;
    public Text inventoryCount;
    public Text slash;
    public Color badColor; 

    public override void InitializeSlot(int id, int needCount)
    {
		OnlyIcon(false);

		base.InitializeSlot(id, needCount);
		countText.text = needCount.ToString();

        // Usable inventory is the stored count minus locked items. If the record lookup throws,
        // the error is logged and the value stays 0.
        int inventory = 0;
		try {
			inventory = InventoryDB.inventoryDB.GetRecord(id).count;
            inventory -= InventoryDB.inventoryDB.GetRecord(id).LockCount;
		}
		catch(System.Exception e)
		{
			Debug.LogError(id.ToString() + e);
		}

        int inChests = InventoryDB.inventoryDB.GetItemInChests(id);

        inventoryCount.text = (inventory + inChests).ToString();

		IsLocked(false);

        // Example: need 5, count 4, locked 1, chests 1 gives 3 + 1 = 4, which is below 5, so the
        // slot shows badColor.
        SetColor(inventory + inChests < needCount);

		countText.gameObject.SetActive(false);
		image.sprite = DB_Core.GetItemSprite(id);
    }

    /// <summary>
    /// true paints both the icon and the background with badColor; false restores inactiveColor on
    /// both.
    /// </summary>
    public void SetColor(bool state)
    {
        image.color = !state ? inactiveColor : badColor;
        backGround.color = state ? badColor : inactiveColor;
    }


    public bool IsLocked(bool state)
    {
        transform.SetParent(transform.parent);
        if (!state)
        {
            // Index childCount moves the slot to the end of its siblings, placing an available
            // slot last.
            transform.SetSiblingIndex(transform.parent.childCount);
        }
        GetComponent<Button>().interactable = !state;
		return state;
    }

	public override void OnlyIcon(bool state)
	{
        SetColor(false);

		inventoryCount.enabled = !state;
        slash.enabled = !state;
		countText.enabled = !state;
	}

    public override void SetActive()
    {
        // Uses only the first item of the slot to pick the description.
        ItemDescription.Instance.SetDescription(BalanceManager.GetItemData(items[0].id).itemType, items[0].id, null, true, true);
    }
}
