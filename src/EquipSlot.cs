using GameItems;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cell of the equipment panel for one EquipReference; it also shows the item on the doll.
/// </summary>
public class EquipSlot : BaseSlot
{
    public EquipReference Equip;

    private Image _wearImage;

    public void InitializeSlot(int id, int count, Image wearImage)
    {
        InitializeSlot(id, count);
        isEmpty = false;
        image.sprite = GetItemSprite(id);
        image.color = Color.white;
        SetActiveCountText(true);
        SetCountText(count.ToString());

        _wearImage = wearImage;
        if (_wearImage != null)
        {
            _wearImage.sprite = Interface_Equip.Instance.GetWearSprite(id);
            _wearImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// An empty slot holds no items, so Interface_Equip.Unequip leaves it alone.
    /// </summary>
    public override void SetEmpty(bool state)
    {
        base.SetEmpty(state);
        if (!state)
            return;
        items = new Item[0];
        if (_wearImage != null)
            _wearImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tapping a filled slot takes the item off.
    /// </summary>
    public override void SetActive()
    {
        Interface_Equip.Instance.Unequip(this);
    }
}
