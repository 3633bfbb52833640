/*
 * Shows one crafting ingredient: the count the recipe needs next to the count held in the
 * inventory, tinted with badColor when there is too little. Selecting the slot makes it the shared
 * lastCraft selection and sends its first item id to CraftManager.
 */
using UnityEngine;
using UnityEngine.UI;
using GameItems;

public class CraftSlot : BaseSlot
{
    static public BaseSlot lastCraft;

    public Text inventoryCount;
    public Text slash;

    public Color badColor;

    public override void InitializeSlot(int id, int needCount)
    {
        OnlyIcon(false);

        base.InitializeSlot(id, needCount);
        countText.text = needCount.ToString();

        int inventoryCountValue = 0;
        // If the inventory lookup throws, the error is logged and 0 is shown, so the slot is
        // tinted as short whenever needCount is above 0.
        try 
        {
            inventoryCountValue = InventoryDB.inventoryDB.GetRecord(id).count;
        }
        catch(System.Exception e)
        {
            Debug.LogError(id.ToString() + e);
        }

        inventoryCount.text = inventoryCountValue.ToString();
      
        IsLocked(false);
        // Example: needCount 5 and 3 held gives 3 < 5, so both image and background get badColor;
        // with 5 held they get inactiveColor.
        SetColor(inventoryCountValue < needCount);

        countText.gameObject.SetActive(false);

        image.sprite = DB_Core.GetItemSprite(id);
    }

    public void SetColor(bool state)
    {
        image.color = state ? badColor : inactiveColor;
        backGround.color = state ? badColor : inactiveColor;
    }

    public bool IsLocked(bool state)
    {
        transform.SetParent(transform.parent);

        if (!state)
            transform.SetSiblingIndex(transform.parent.childCount);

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
        // The static lastCraft is shared by every craft slot and is passed by reference, so
        // ChangeActive can read and replace the current selection.
        ChangeActive(ref lastCraft);

        backGround.color = activeColor;

        GameItems.CraftManager.instance.SetInfo(items[0].id);
    }
}
