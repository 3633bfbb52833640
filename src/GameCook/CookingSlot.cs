/*
 * Cooking UI slot that shows an item's sprite with a hidden count text and passes itself to
 * CookingSystem when selected.
 */
using UnityEngine;

namespace GameCook
{
    public class CookingSlot : GameItems.BaseSlot
    {
        public override void SetActive()
        {
            CookingSystem.instance.SetInfo(this);
        }

        public override void InitializeSlot(int id, int count)
        {
            base.InitializeSlot(id, count);
            // The count text is hidden, but its text is still filled in below.
            SetActiveCountText(false);
            image.color = Color.white;
            countText.text = count.ToString();
            image.sprite = GameItems.DB_Core.GetItemSprite(id);
        }
    }
}
